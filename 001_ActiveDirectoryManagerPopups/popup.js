// Client functions the popup pages call: messages, closing the popup (the opener's callback
// first), showing the member list, adding a member, and ticking an OU's children with it.

function DisplayMessage(type, text) {
    showMessage('alertbox', text);
    document.getElementById('alertbox').className = type;
}

function showMessage(box, text) {
    var element = document.getElementById(box);
    element.textContent = text;
    element.style.display = '';
}

function jPopUpParentCallBack(arg) {
    if (window.opener && window.opener.jPopUpCallBack) {
        window.opener.jPopUpCallBack(arg);
    }
}

function jPopUpParentClose() {
    window.close();
}

function divVisible() {
    document.getElementById('divMembers').style.display = '';
}

function divInVisible() {
    document.getElementById('divMembers').style.display = 'none';
}

// Appends "name♠guid♥" to the hidden member field and the name to the member list.
function addMember(name, guid) {
    document.getElementById('hdnLstMembers').value += name + '\u2660' + guid + '\u2665';
    document.getElementById('lstMembers').options.add(new Option(name, guid));
}

// A ticked (or unticked) tree node ticks (or unticks) the nodes below it. Mono's TreeView names a
// node's check box <tree>_cs_<path> and puts the node's children in the element <tree>_<path>.
document.addEventListener('click', function (e) {
    var node = /^(.+)_cs_([0-9_]+)$/.exec(e.target.name || '');
    var children = node && e.target.type === 'checkbox' && document.getElementById(node[1] + '_' + node[2]);
    if (children) {
        children.querySelectorAll('input[type=checkbox]').forEach(function (c) { c.checked = e.target.checked; });
    }
});
