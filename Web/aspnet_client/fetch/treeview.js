// Client side of Fetch.WebControls.TreeView. The tree writes these calls into its nodes' handlers;
// the hidden fields <tree>_Command, _Select1, _Select2 carry the action back to the server.
// Commands posted: "Expand" (image click), "Move" (node dropped on another node).
var Fetch_TreeView_drag = null, Fetch_TreeView_drop = null;

function Fetch_TreeView_Post(field)
{
	field.form.submit();
	return false;
}

function Fetch_TreeView_Expand(key, command, select1)
{
	select1.value = key;
	command.value = "Expand";
	return Fetch_TreeView_Post(command);
}

function Fetch_TreeView_ShowPopMenu(item, select1, menu)
{
	select1.value = item.getAttribute("menuId");
	var r = item.getBoundingClientRect();
	menu.style.left = (r.left + window.pageXOffset + 20) + "px";
	menu.style.top = (r.bottom + window.pageYOffset) + "px";
	menu.style.visibility = "visible";
	setTimeout(function () { document.addEventListener("click", function hide() { menu.style.visibility = "hidden"; document.removeEventListener("click", hide); }); }, 0);
	return false;
}

function Fetch_TreeView_SelectItem(item)
{
	item.style.backgroundColor = "#dde8f5";
	return true;
}

function Fetch_TreeView_UnSelectItem(item)
{
	item.style.backgroundColor = "";
	return true;
}

function Fetch_TreeView_node_ondragstart(item, image)
{
	Fetch_TreeView_drag = item;
	Fetch_TreeView_drop = null;
	return true;
}

function Fetch_TreeView_node_ondrag(item, image)
{
	return true;
}

function Fetch_TreeView_node_ondragenter(item)
{
	if (item != Fetch_TreeView_drag)
	{
		Fetch_TreeView_drop = item;
		Fetch_TreeView_SelectItem(item);
	}
	return true;
}

function Fetch_TreeView_node_ondragleave(item)
{
	Fetch_TreeView_UnSelectItem(item);
	return true;
}

function Fetch_TreeView_node_ondragend(item, command, select1, select2, image, confirmMove)
{
	var target = Fetch_TreeView_drop;
	Fetch_TreeView_drag = Fetch_TreeView_drop = null;
	if (target == null || target == item)
		return false;
	if (confirmMove && !confirm("把节点移到“" + target.innerText + "”下？"))
		return false;
	select1.value = item.getAttribute("menuId");
	select2.value = target.getAttribute("menuId");
	command.value = "Move";
	return Fetch_TreeView_Post(command);
}

// The tree's scripts address the form as Form1 and its fields as Form1.all.<name>.
if (window.Form1 && !Form1.all) Form1.all = Form1;
// ... and the drag image as Form1.<tree>_DragImage, which only old browsers give for an image.
window.addEventListener("DOMContentLoaded", function ()
{
	if (!window.Form1) return;
	var l = Form1.querySelectorAll("img[id$='_DragImage']");
	for (var i = 0; i < l.length; i++)
		if (!Form1[l[i].id]) Form1[l[i].id] = l[i];
});
