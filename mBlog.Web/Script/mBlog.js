// mBlog's front-end script: asks Ajax.aspx for the login box, the counts of the articles shown,
// an article's comments and the calendar of another month.
var mblogRoot = document.currentScript.src.replace(/Script\/mBlog\.js.*$/, "");

function mblogAjax(query, done) {
    var xhr = new XMLHttpRequest();
    xhr.open("GET", mblogRoot + "Ajax.aspx?" + query, true);
    xhr.onreadystatechange = function () {
        if (xhr.readyState == 4 && xhr.status == 200) done(xhr.responseText);
    };
    xhr.send(null);
}

// 登录信息：登录框，会员的资料填入评论和留言表单
mblogAjax("action=showlogininfo", function (text) {
    var info = text.split("|||");
    document.getElementById("logininfo").innerHTML = info[0];
    if (!info[1]) return;
    for (var i = 0; i < document.forms.length; i++) {
        var form = document.forms[i];
        if (form.commentcontent || form.guestbookcontent) {
            form.membername.value = info[1];
            form.url.value = info[3];
            form.email.value = info[4];
            form.qq.value = info[5];
        }
    }
});

// 首页和分类页：每篇日志的评论、浏览、引用数
if (typeof allarticleId != "undefined" && allarticleId.length > 0) {
    mblogAjax("allarticleid=" + allarticleId, function (text) {
        var ids = allarticleId.split(","), infos = text.split("|||");
        for (var i = 0; i < ids.length && i < infos.length; i++) {
            var element = document.getElementById("articleinfo" + ids[i]);
            if (element) element.innerHTML = infos[i];
        }
    });
}

// 日志页：计数并显示评论
if (typeof articleId != "undefined") {
    mblogAjax("articleid=" + articleId, function (text) {
        var parts = text.split("|||");
        document.getElementById("articleinfo" + articleId).innerHTML = parts[0];
        document.getElementById("comments").innerHTML = parts[1];
    });
}

// 日历：上月、下月
function calendar(yearMonth, step) {
    var date = yearMonth.split("-"), year = parseInt(date[0], 10), month = parseInt(date[1], 10) + step;
    if (month < 1) { month = 12; year--; }
    if (month > 12) { month = 1; year++; }
    mblogAjax("date=" + year + "-" + (month < 10 ? "0" : "") + month + "-01", function (text) {
        document.getElementById("calendar").innerHTML = text;
    });
}
