// The replies to the diagram's client callbacks: the functions that the generated
// WebForm_DoCallback calls name.

// "html##url##width##height##shown##close": the modal box opens with the page at url, or else with
// html, and runs shown once it is open and close once it is closed.
function showModalDialogue(result) {
    var parts = result.split('##');
    if (parts[0] == '' && parts[1] == '') return;
    Modalbox.show(parts[0], { url: parts[1], width: parts[2], height: parts[3],
        afterLoad: function () { eval(parts[4]); }, afterHide: function () { eval(parts[5]); } });
}

function nodeDoubleClicked(result) {
    showModalDialogue(result);
}

function nodeDetailsClicked(result) {
    showModalDialogue(result);
}

// The handler has changed the nodes, so the page posts back and draws the diagram again.
function nodeDeleteClicked(result) {
    document.forms[0].submit();
}

// "id|id##id~e~|text@id~w~|text@id~i~|text": each listed node loses its earlier marks and takes
// its messages, in its hidden MessageText div (joined with "##") and in its tooltip, and the class
// of the gravest of them.
function ReturnNodeStatuses(result) {
    var parts = result.split('##');
    var classNames = [returnClassName('error'), returnClassName('warning'), returnClassName('info')];
    var ids = parts[0].split('|'), messages = {}, gravest = {};
    for (var i = 0; i < ids.length; i++) {
        messages[ids[i]] = [];
        gravest[ids[i]] = 3;
    }

    var entries = parts[1] ? parts[1].split('@') : [];
    for (var j = 0; j < entries.length; j++) {
        var id = entries[j].substring(0, entries[j].indexOf('~'));
        if (!messages[id]) continue;
        messages[id].push(entries[j].substring(entries[j].indexOf('|') + 1).escapeHTML());
        gravest[id] = Math.min(gravest[id], 'ewi'.indexOf(entries[j].charAt(id.length + 1)));
    }

    for (var nodeId in messages) {
        var node = document.getElementById(nodeId);
        if (!node) continue;
        for (var k = 0; k < classNames.length; k++)
            if (classNames[k]) Element.removeClassName(node, classNames[k]);
        if (gravest[nodeId] < 3 && classNames[gravest[nodeId]])
            Element.addClassName(node, classNames[gravest[nodeId]]);
        document.getElementById(nodeId + 'MessageText').innerHTML = messages[nodeId].join('##');
        Tooltip.attach(node, messages[nodeId].join('<br />'));
    }
}

// The replies to a reposition and to the start-up callback carry nothing.
function nodeSuccessfullyRepositioned(result) {
}

function InitializeDiagram(result) {
}
