// The server's half of the diagram's jobs, through the real host: the page, and client callbacks
// posted as the browser posts them.
const test = require('node:test');
const assert = require('node:assert');
const { startExample, openPage } = require('./example');

let example;
test.before(async function () { example = await startExample(); });
test.after(function () { return example.stop(); });

function result(reply) {
    assert.strictEqual(reply.status, 200);
    return reply.text.replace(/^\d+\|/, '');
}

function position(html, nodeId) {
    const found = new RegExp('left: (\\d+)px; top:(\\d+)px;[^"]*" id="' + nodeId + '"').exec(html);
    return found && [Number(found[1]), Number(found[2])];
}

function nodeTarget(html, nodeId) {
    return new RegExp('id="' + nodeId + '"[^>]*WebForm_DoCallback\\(\'([^\']+)\'').exec(html)[1];
}

test('the page holds every node, its settings and its line images', async function () {
    const page = await openPage(example.base + '/Default.aspx');

    assert.deepStrictEqual(position(page.html, 'start'), [245, 10]);
    assert.deepStrictEqual(position(page.html, 'plan'), [40, 150]);
    assert.deepStrictEqual(position(page.html, 'build'), [430, 150]);
    assert.deepStrictEqual(position(page.html, 'test'), [300, 290]);
    assert.match(page.html, /title="Where the work starts"[^>]*><div[^>]*><img src='\/images\/start.png'\/><\/div><div[^>]*>Start<\/div>/);
    assert.match(page.html, /background-image:url\('\/images\/stage.png'\)[^>]*><div[^>]*>Plan<\/div>/);
    assert.match(page.html, /id='startData' style='display:none;'>direct\|0\|333333\|1</);
    assert.match(page.html, /id='buildData' style='display:none;'>right\|1\|CC0000\|1</);
    for (const link of ['startParentOfplan', 'startParentOfbuild', 'buildParentOftest', 'planChildOfstart', 'buildChildOfstart', 'testChildOfbuild'])
        assert.match(page.html, new RegExp("<img id='" + link + "'[^>]*/><img id='" + link + "Arrow'"));
});

test('a reposition is kept, and a fresh visit shows the node at its new place', async function () {
    const page = await openPage(example.base + '/Default.aspx');

    assert.strictEqual(result(await page.callback(nodeTarget(page.html, 'plan'), '0120|55')), '');

    const next = await page.reload();
    assert.notStrictEqual(/<div id='(\w+)' style='width:600px/.exec(next.html)[1], /<div id='(\w+)' style='width:600px/.exec(page.html)[1]);
    assert.deepStrictEqual(position(next.html, 'plan'), [120, 55]);
    assert.match(next.html, /<li>NodeRepositioned Plan to 120,55<\/li>/);
});

test('the container repositions a node by its id, and ignores an id that no node has', async function () {
    const page = await openPage(example.base + '/Default.aspx');

    assert.strictEqual(result(await page.callback('diagram', '0200|300|test')), '');
    assert.strictEqual(result(await page.callback('diagram', '0210|310|nobody')), '');

    const next = await page.reload();
    assert.deepStrictEqual(position(next.html, 'test'), [200, 300]);
    assert.doesNotMatch(next.html, /210,310/);
});

test('a double-click gives the handler\'s modal box in six parts', async function () {
    const page = await openPage(example.base + '/Default.aspx');

    const parts = result(await page.callback(nodeTarget(page.html, 'start'), '1')).split('##');

    assert.deepStrictEqual(parts, ['<h3>Start</h3><p>Where the work starts</p>', '', '320px', '160px',
        "document.getElementById('status').innerHTML = 'Showing Start'", "document.getElementById('status').innerHTML = 'Closed Start'"]);
});

test('a status check gives every node id, then the messages that the handler added', async function () {
    const page = await openPage(example.base + '/Default.aspx');

    assert.strictEqual(result(await page.callback('diagram', '2')),
        'start|plan|build|test##plan~i~|Plan stands at 40,150@build~e~|Build failed@test~w~|Test waits for Build');
});

test('a status check on a diagram whose nodes are all deleted gives no ids and no messages', async function () {
    let page = await openPage(example.base + '/Default.aspx');
    for (const nodeId of ['start', 'plan', 'build', 'test']) {
        assert.strictEqual(result(await page.callback(nodeTarget(page.html, nodeId), '4')), '');
        page = await page.reload();
    }

    assert.strictEqual(result(await page.callback('diagram', '2')), '##');
});

test('the start-up callback raises DiagramInitialized with the diagram\'s offsets', async function () {
    const page = await openPage(example.base + '/Default.aspx');

    assert.strictEqual(result(await page.callback('diagram', '712~30')), '');

    assert.match((await page.reload()).html, /<li>DiagramInitialized at 12,30<\/li>/);
});
