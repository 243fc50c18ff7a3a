// The node callbacks in a browser: double-click, details, delete, status polling, and the diagram
// inside an UpdatePanel.
const test = require('node:test');
const assert = require('node:assert');
const { startExampleAndBrowser, openBrowserPage, waitForDragging, place, drag, link } = require('./example');

const started = startExampleAndBrowser();

async function assertDoubleClickOpensTheModal(page) {
    await page.dblclick('#start');
    await page.waitForSelector('#MB_window');
    assert.strictEqual(await page.innerHTML('#MB_content'), '<h3>Start</h3><p>Where the work starts</p>');
    assert.deepStrictEqual(await page.locator('#MB_window').evaluate(function (box) { return [box.style.width, box.style.height]; }), ['320px', '160px']);
    assert.strictEqual(await page.textContent('#status'), 'Showing Start');

    await page.click('#MB_close');
    assert.strictEqual(await page.locator('#MB_window').count(), 0);
    assert.strictEqual(await page.textContent('#status'), 'Closed Start');
}

// Waits for the first status poll's reply. A click right after it is answered before the next
// poll: a poll's callback would replace a pending one, as WebForm_DoCallback keeps a single
// synchronous callback.
function waitForStatuses(page) {
    return page.waitForFunction(function () { return /nodeWarning/.test(document.getElementById('test').className); }, null, { timeout: 10000 });
}

test('a double-click opens the handler\'s modal box, and its scripts run when it opens and closes', async function () {
    const page = await openBrowserPage(started.browser, started.example.base + '/Default.aspx');
    await waitForStatuses(page);

    await assertDoubleClickOpensTheModal(page);
    assert.deepStrictEqual(page.errors, []);
});

test('a status poll marks each node with the class of its gravest message, and shows the messages', async function () {
    const page = await openBrowserPage(started.browser, started.example.base + '/Default.aspx');

    await waitForStatuses(page);

    const classes = await page.evaluate(function () {
        return ['start', 'plan', 'build', 'test'].map(function (id) { return document.getElementById(id).className; });
    });
    assert.deepStrictEqual(classes, ['easydiagram_abs', 'easydiagram_abs nodeInfo', 'easydiagram_abs nodeError', 'easydiagram_abs nodeWarning']);
    assert.strictEqual(await page.innerHTML('#planMessageText'), 'Plan stands at 40,150');
    await page.hover('#build');
    assert.strictEqual(await page.textContent('#tooltip'), 'Build failed');
    assert.deepStrictEqual(page.errors, []);
});

test('the details button sends the node\'s status messages, and the reply opens in the modal box', async function () {
    const page = await openBrowserPage(started.browser, started.example.base + '/Default.aspx');
    let navigated = false;
    page.on('framenavigated', function () { navigated = true; });
    await waitForStatuses(page);

    await page.click('#test button');

    await page.waitForSelector('#MB_window');
    assert.strictEqual(await page.innerHTML('#MB_content'), '<h3>Details of Test</h3><ul><li>Test waits for Build</li></ul>');
    assert.strictEqual(navigated, false);
    assert.deepStrictEqual(page.errors, []);
});

test('a delete takes the node and its lines off the page and out of the diagram\'s nodes', async function () {
    const page = await openBrowserPage(started.browser, started.example.base + '/Default.aspx');
    await waitForStatuses(page);
    const postedBack = page.waitForEvent('load');

    await page.click('#test .deleteNode');
    await postedBack;
    await waitForDragging(page);

    assert.strictEqual(await page.locator('#test').count(), 0);
    assert.strictEqual(await page.locator('#buildParentOftest, #testChildOfbuild').count(), 0);
    assert.strictEqual((await link(page, 'start', 'build')).shown, 1);
    await page.reload();
    assert.strictEqual(await page.locator('#test').count(), 0);
    assert.deepStrictEqual(page.errors, []);
});

test('inside an UpdatePanel, lines, dragging and double-clicks work, also after a partial postback', async function () {
    const page = await openBrowserPage(started.browser, started.example.base + '/UpdatePanel.aspx');
    assert.strictEqual((await link(page, 'start', 'plan')).shown, 1);
    // The request manager ends the request once the panel's new content is in place and its
    // start-up scripts have drawn the lines; a full postback would lose the flag.
    await page.evaluate(function () {
        Sys.WebForms.PageRequestManager.getInstance().add_endRequest(function () { window.partialPostbackEnded = true; });
    });
    await page.click('#refresh');
    await page.waitForFunction(function () { return window.partialPostbackEnded; });
    await waitForDragging(page);

    assert.strictEqual((await link(page, 'start', 'plan')).shown, 1);
    const answered = page.waitForResponse(function (response) { return /__CALLBACKPARAM=0/.test(response.request().postData() || ''); });
    await drag(page, '#plan', 60, 40, 6);
    await answered;
    assert.deepStrictEqual(await place(page, 'plan'), [100, 190]);
    await assertDoubleClickOpensTheModal(page);
    assert.deepStrictEqual(page.errors, []);

    await page.reload();
    await waitForDragging(page);
    assert.deepStrictEqual(await place(page, 'plan'), [100, 190]);
});
