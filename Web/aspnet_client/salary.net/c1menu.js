// Client side of Fetch.WebControls.WebMenu: the c1c_* handlers WebMenuItem writes.
// An item's menu element carries c1_item_styles / c1_sel_item_styles ("className:x;"); an item
// with a sub-menu carries c1_submenu_id and c1_submenu_open ("click" on a bar, "over" in a list).
var AutoShowMenu = false;

function c1c_menu(item)
{
	var m = item.parentNode;
	while (m && !(m.getAttribute && m.getAttribute("c1_item_styles"))) m = m.parentNode;
	return m;
}

function c1c_style(item, attr)
{
	var m = c1c_menu(item);
	var s = m ? m.getAttribute(attr) : "";
	return s.replace(/^className:/, "").replace(/;$/, "");
}

function c1c_hide_all(except)
{
	var list = document.querySelectorAll("div[c1_item_styles]");
	for (var i = 0; i < list.length; i++)
		if (list[i].style.position == "absolute" && except.indexOf(list[i]) < 0)
			list[i].style.visibility = "hidden";
}

function c1c_open(item)
{
	var id = item.getAttribute("c1_submenu_id");
	var open = [];
	for (var m = c1c_menu(item); m; m = m.c1c_from ? c1c_menu(m.c1c_from) : null) open.push(m);
	if (!id) { c1c_hide_all(open); return; }
	var sub = document.getElementById(id);
	open.push(sub);
	c1c_hide_all(open);
	var r = item.getBoundingClientRect();
	var horz = item.getAttribute("c1_submenu_open") == "click";
	sub.c1c_from = item;
	sub.style.left = (horz ? r.left : r.right) + window.pageXOffset + "px";
	sub.style.top = (horz ? r.bottom : r.top) + window.pageYOffset + "px";
	sub.style.visibility = "visible";
}

function c1c_onmouseover(e, item)
{
	item.className = c1c_style(item, "c1_sel_item_styles");
	if (item.getAttribute("c1_submenu_open") != "click" || AutoShowMenu) c1c_open(item);
}

function c1c_onmouseover1(e, item)
{
	item.className = c1c_style(item, "c1_sel_item_styles");
	if (AutoShowMenu) c1c_open(item);
}

function c1c_mnu_check_mouse_out(e, item)
{
	return !(e.relatedTarget && item.contains(e.relatedTarget));
}

function c1c_onmouseout(e, item)
{
	item.className = c1c_style(item, "c1_item_styles");
}

function c1c_onmouseout_submenu(e, menu)
{
}

function c1c_onclick(e, item)
{
	e.stopPropagation();
	if (item.getAttribute("c1_submenu_id")) { AutoShowMenu = true; c1c_open(item); return; }
	AutoShowMenu = false;
	c1c_hide_all([]);
}

document.addEventListener("click", function () { AutoShowMenu = false; c1c_hide_all([]); });
