// Stand-in for the tooltip library that shows a node's status messages; no registry serves it.
// Only what callbackevents.js calls: Tooltip.attach(element, html) shows html beside the element
// while the pointer is over it; attaching again replaces it, and '' shows nothing. The element's
// own onmouseover and onmouseout stay as they are.
var Tooltip = {
    attach: function (element, html) {
        element.tooltipHtml = html;
        if (element.tooltipAttached) return;
        element.tooltipAttached = true;
        element.addEventListener('mouseenter', function () { Tooltip.show(element); }, false);
        element.addEventListener('mouseleave', Tooltip.hide, false);
    },

    show: function (element) {
        if (!element.tooltipHtml) return;
        var tip = document.getElementById('tooltip');
        if (!tip) {
            tip = document.createElement('div');
            tip.id = 'tooltip';
            document.body.appendChild(tip);
        }
        var box = element.getBoundingClientRect();
        tip.innerHTML = element.tooltipHtml;
        tip.style.left = (box.right + window.pageXOffset + 8) + 'px';
        tip.style.top = (box.top + window.pageYOffset) + 'px';
        tip.style.display = 'block';
    },

    hide: function () {
        var tip = document.getElementById('tooltip');
        if (tip) tip.style.display = 'none';
    }
};
