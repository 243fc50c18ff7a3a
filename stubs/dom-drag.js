// Stand-in for the DOM drag library that the diagram's nodes call; no registry serves it. Only
// what is called: Drag.init(o, oRoot, minX, maxX, minY, maxY) makes the element o draggable by
// its left and top within those bounds, and calls o.onDrag(x, y) at each move and
// o.onDragEnd(x, y) at the drop, with its new left and top. It leaves the page's own
// document.onmousedown, onmousemove and onmouseup alone, and a drag that starts on o does not
// reach them.
var Drag = {
    init: function (o, oRoot, minX, maxX, minY, maxY) {
        o.onmousedown = function (e) {
            e.stopPropagation();
            e.preventDefault();
            Drag.start(o, e.clientX, e.clientY, minX, maxX, minY, maxY);
        };
    },

    start: function (o, mouseX, mouseY, minX, maxX, minY, maxY) {
        var startX = parseInt(o.style.left) || 0;
        var startY = parseInt(o.style.top) || 0;
        var moved = false;

        function move(e) {
            var x = Math.min(Math.max(startX + e.clientX - mouseX, minX), maxX);
            var y = Math.min(Math.max(startY + e.clientY - mouseY, minY), maxY);
            o.style.left = x + 'px';
            o.style.top = y + 'px';
            moved = true;
            if (o.onDrag) o.onDrag(x, y);
        }

        function end() {
            document.removeEventListener('mousemove', move, true);
            document.removeEventListener('mouseup', end, true);
            if (moved && o.onDragEnd) o.onDragEnd(parseInt(o.style.left), parseInt(o.style.top));
        }

        document.addEventListener('mousemove', move, true);
        document.addEventListener('mouseup', end, true);
    }
};
