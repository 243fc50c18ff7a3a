// The diagram's own client script: the lines between the nodes, the locked children that follow
// their parent, body dragging and the diagram's offset on the page. The scripts that
// DiagramContainer and InternalDiagramNode generate call these functions.

// Where each node stood when the current page drag began (MoveNode); a new mousedown starts anew.
// While the page is dragged (isBodyDragging, of the body-dragging script), the browser neither
// selects nor drags the page's content, which would stop the next page drag.
var bodyDragStart = {};
document.addEventListener('mousedown', function () { bodyDragStart = {}; }, false);
document.addEventListener('selectstart', stopWhileBodyDragging, false);
document.addEventListener('dragstart', stopWhileBodyDragging, false);

function stopWhileBodyDragging(e) {
    if (window.isBodyDragging) e.preventDefault();
}

function splitIds(ids) {
    var all = ids.split(','), found = [];
    for (var i = 0; i < all.length; i++)
        if (all[i] != '') found.push(all[i]);
    return found;
}

// "linetype|decoration|colour|width", from the node's hidden Data div
function lineSettings(nodeId) {
    var data = document.getElementById(nodeId + 'Data').innerHTML.split('|');
    return { type: data[0], deco: data[1], col: data[2], wid: parseInt(data[3]) };
}

// the node's centre on the diagram, and half its size
function nodeCentre(node) {
    return { x: node.offsetLeft + node.offsetWidth / 2, y: node.offsetTop + node.offsetHeight / 2,
        halfWidth: node.offsetWidth / 2, halfHeight: node.offsetHeight / 2 };
}

// the line sizes that CreateChildControls preloads: 1 to 9, then the tens to 190
function lineBox(size) {
    if (size < 10) return Math.max(Math.round(size), 1);
    return Math.min(Math.round(size / 10) * 10, 190);
}

function showLine(imageId, visible) {
    var line = document.getElementById(imageId), arrow = document.getElementById(imageId + 'Arrow');
    if (line) line.style.visibility = visible ? 'visible' : 'hidden';
    if (arrow) arrow.style.visibility = visible ? 'visible' : 'hidden';
}

// Draws the link between two nodes, where they stand, into the image pair imageId (and its
// Arrow), in the parent's line settings, and hides the pair of the link's other side.
function drawLink(parentId, childId, imageId, otherImageId) {
    var parent = document.getElementById(parentId), child = document.getElementById(childId);
    var line = document.getElementById(imageId), arrow = document.getElementById(imageId + 'Arrow');
    if (!parent || !child || !line || !arrow) return;

    var from = nodeCentre(parent), to = nodeCentre(child), settings = lineSettings(parentId);
    var width = Math.max(Math.abs(to.x - from.x), settings.wid), height = Math.max(Math.abs(to.y - from.y), settings.wid);
    // the line reaches the child from this x, at the parent's height: the parent's centre, or the
    // corner of a right angle
    var fromX = from.x;

    line.style.border = '0';
    if (settings.type == 'right') {
        // along the parent's height, then up or down to the child
        var stroke = settings.wid + 'px ' + (settings.deco == '1' ? 'dotted' : 'solid') + ' #' + settings.col;
        line.src = returnTransparentPixel();
        line.style.boxSizing = 'border-box';
        line.style[to.y >= from.y ? 'borderTop' : 'borderBottom'] = stroke;
        line.style[to.x >= from.x ? 'borderRight' : 'borderLeft'] = stroke;
        fromX = to.x;
    }
    else
        line.src = returnImage(lineBox(Math.max(width, height)), (to.x - from.x) * (to.y - from.y) >= 0 ? 'down' : 'up', settings.col, settings.deco, settings.wid);
    line.style.left = Math.round(Math.min(from.x, to.x)) + 'px';
    line.style.top = Math.round(Math.min(from.y, to.y)) + 'px';
    line.style.width = Math.round(width) + 'px';
    line.style.height = Math.round(height) + 'px';

    // the arrow's tip stands where the line meets the child's edge, and points at the child
    var dx = fromX - to.x, dy = from.y - to.y;
    var reach = Math.min(dx == 0 ? 1 : to.halfWidth / Math.abs(dx), dy == 0 ? 1 : to.halfHeight / Math.abs(dy), 1);
    var tipX = to.x + dx * reach, tipY = to.y + dy * reach;
    var size = settings.wid > 2 ? 14 + (settings.wid - 2) * 3 : 14;
    var pointsDown = to.y >= from.y;
    arrow.src = returnArrow(size, pointsDown ? 'up' : 'down', settings.col, settings.deco, settings.wid);
    arrow.style.left = Math.round(tipX - size / 2) + 'px';
    arrow.style.top = Math.round(pointsDown ? tipY - size : tipY) + 'px';

    showLine(imageId, true);
    showLine(otherImageId, false);
}

// The lines from the node to each node it is parent of (ids). The nodes are read where they
// stand, so x and y, the node's left and top, are not needed.
function drawParentLine(nodeId, ids, x, y) {
    var children = splitIds(ids);
    for (var i = 0; i < children.length; i++)
        drawLink(nodeId, children[i], nodeId + 'ParentOf' + children[i], children[i] + 'ChildOf' + nodeId);
}

// The lines from each node that the node is a child of (ids) to the node.
function drawChildLine(nodeId, ids, x, y) {
    var parents = splitIds(ids);
    for (var i = 0; i < parents.length; i++)
        drawLink(parents[i], nodeId, nodeId + 'ChildOf' + parents[i], parents[i] + 'ParentOf' + nodeId);
}

// The node's resting position, "x,y" in its hidden InitPosition div; filled where it is empty.
function initPosition(nodeId) {
    var node = document.getElementById(nodeId), position = document.getElementById(nodeId + 'InitPosition');
    if (position.innerHTML == '')
        position.innerHTML = parseInt(node.style.left) + ',' + parseInt(node.style.top);
    var xy = position.innerHTML.split(',');
    return [parseInt(xy[0]), parseInt(xy[1])];
}

// the ids that a "key:id,id,~key:id,~" list holds for the key
function idsOf(lists, key) {
    var entries = lists.split('~');
    for (var i = 0; i < entries.length; i++) {
        var entry = entries[i].split(':');
        if (entry[0] == key) return entry[1];
    }
    return '';
}

// Moves the node's children (ids) by the node's movement from its resting position to x, y:
// horizontally with lockX, vertically with lockY; with autoSnap they take the node's x. Then
// their lines are drawn again, with their own parents and children from the two lists.
function drawLockedNodes(nodeId, ids, x, y, lockX, lockY, autoSnap, parentLists, childLists) {
    var start = initPosition(nodeId);
    var children = splitIds(ids);

    for (var i = 0; i < children.length; i++) {
        var child = document.getElementById(children[i]);
        if (!child) continue;
        var childStart = initPosition(children[i]);
        if (lockX) child.style.left = (childStart[0] + x - start[0]) + 'px';
        if (lockY) child.style.top = (childStart[1] + y - start[1]) + 'px';
        if (autoSnap) child.style.left = x + 'px';
    }

    drawParentLine(nodeId, ids, x, y);
    for (var j = 0; j < children.length; j++) {
        if (!document.getElementById(children[j])) continue;
        drawParentLine(children[j], idsOf(parentLists, children[j]));
        drawChildLine(children[j], idsOf(childLists, children[j]));
    }
}

// Body dragging: the node stands where it stood when the page drag began, moved by dx, dy.
function MoveNode(nodeId, parentIds, childIds, dx, dy) {
    var node = document.getElementById(nodeId);
    if (!node) return;
    if (!bodyDragStart[nodeId])
        bodyDragStart[nodeId] = [parseInt(node.style.left), parseInt(node.style.top)];
    node.style.left = (bodyDragStart[nodeId][0] + dx) + 'px';
    node.style.top = (bodyDragStart[nodeId][1] + dy) + 'px';
}

// The diagram's offset on the page, kept in its hidden inputs and returned as "x~y".
function setOffsets(diagramId, width, height) {
    var x = 0, y = 0;
    for (var element = document.getElementById(diagramId); element; element = element.offsetParent) {
        x += element.offsetLeft;
        y += element.offsetTop;
    }
    document.getElementById(diagramId + '_xOffSet').value = x;
    document.getElementById(diagramId + '_yOffSet').value = y;
    document.getElementById(diagramId + '_xStart').value = x;
    document.getElementById(diagramId + '_yStart').value = y;
    return x + '~' + y;
}
