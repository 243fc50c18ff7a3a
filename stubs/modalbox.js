// Stand-in for the modal box library that the diagram's callback replies open; no registry serves
// it. Only what callbackevents.js calls: Modalbox.show(html, options) shows html, or with
// options.url the content of that page fetched from the server, in a box of options.width by
// options.height over the page, with a control that closes it (Modalbox.hide); options.afterLoad
// runs once it is open and options.afterHide once it is closed. #MB_loading shows while a page
// is fetched.
var Modalbox = {
    options: null,

    show: function (html, options) {
        Modalbox.hide();
        Modalbox.options = options;

        var overlay = document.createElement('div');
        overlay.id = 'MB_overlay';
        document.body.appendChild(overlay);

        var box = document.createElement('div');
        box.id = 'MB_window';
        box.style.width = options.width;
        box.style.height = options.height;
        box.innerHTML = '<a id="MB_close" href="#" title="Close">&times;</a><div id="MB_content"></div>';
        document.body.appendChild(box);
        document.getElementById('MB_close').onclick = function () { Modalbox.hide(); return false; };

        var content = document.getElementById('MB_content');
        if (options.url) {
            content.innerHTML = '<div id="MB_loading">Loading</div>';
            new Ajax.Updater(content, options.url, { method: 'get', onComplete: Modalbox.loaded });
        }
        else {
            content.innerHTML = html;
            Modalbox.loaded();
        }
    },

    loaded: function () {
        if (Modalbox.options && Modalbox.options.afterLoad) Modalbox.options.afterLoad();
    },

    hide: function () {
        var box = document.getElementById('MB_window');
        if (!box) return;
        box.parentNode.removeChild(box);
        var overlay = document.getElementById('MB_overlay');
        overlay.parentNode.removeChild(overlay);

        var options = Modalbox.options;
        Modalbox.options = null;
        if (options && options.afterHide) options.afterHide();
    }
};
