// MyAjax: client side of Fetch.Common.MyAjajHelper.
//   var a = new MyAjax("a"); a.url = "Behind.aspx?...&Command="; a.myAjaxKey = "<helper.keyId>";
//   a.Command(cmd, param, message) requests url + cmd + "&Param=" + param + "&myAjaxKey=" + key,
//   shows message while waiting and reads the answer
//   <MyAjax result="success|failure|error"><message/><detail/><script/>...</MyAjax>:
//   on success the scripts run, otherwise the message (and detail) is shown.
if (!window.navigate) window.navigate = function (url) { window.location.href = url; };

function MyAjax(name)
{
	this.name = name;
	this.url = "";
	this.myAjaxKey = "";
}

MyAjax.prototype.Wait = function (message)
{
	var d = document.getElementById("__myAjaxWait");
	if (!d)
	{
		d = document.createElement("div");
		d.id = "__myAjaxWait";
		d.style.cssText = "position:fixed;top:40%;left:35%;padding:8px 16px;background:#ffffe1;border:1px solid #888;font-size:12px;z-index:9999";
		document.body.appendChild(d);
	}
	d.innerText = message || "";
	d.style.display = message ? "block" : "none";
};

MyAjax.prototype.Command = function (cmd, param, message)
{
	var self = this;
	var x = new XMLHttpRequest();
	x.open("GET", this.url + encodeURIComponent(cmd) + "&Param=" + encodeURIComponent(param == null ? "" : param)
		+ "&myAjaxKey=" + encodeURIComponent(this.myAjaxKey) + "&rnd=" + Math.random(), true);
	x.onreadystatechange = function ()
	{
		if (x.readyState != 4) return;
		self.Wait(null);
		self.Result(x.responseText);
	};
	this.Wait(message);
	x.send(null);
};

MyAjax.prototype.Result = function (text)
{
	var i = text.indexOf("<MyAjax"), j = text.lastIndexOf("</MyAjax>");
	if (i < 0 || j < 0) { alert("服务器没有返回结果。"); return; }
	var root = new DOMParser().parseFromString(text.substring(i, j + 9), "text/xml").documentElement;
	var get = function (tag) { var n = root.getElementsByTagName(tag); return n.length ? n[0].textContent : ""; };
	var result = root.getAttribute("result");
	if (result == "success")
	{
		var s = root.getElementsByTagName("script");
		for (var k = 0; k < s.length; k++) (0, eval)(s[k].textContent);
	}
	else if (result == "failure")
		alert(get("message"));
	else
		alert(get("message") + "\n" + get("detail"));
};
