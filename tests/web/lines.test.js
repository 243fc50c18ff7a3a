// The diagram in a browser: its lines, dragging a node, locked children and body dragging.
const test = require('node:test');
const assert = require('node:assert');
const { startExampleAndBrowser, openBrowserPage, waitForDragging, place, drag, link } = require('./example');

const started = startExampleAndBrowser();

// the shown line stretches from the parent's centre to the child's
function assertJoins(shown) {
    const ends = [Math.min(shown.from[0], shown.to[0]), Math.min(shown.from[1], shown.to[1]), Math.max(shown.from[0], shown.to[0]), Math.max(shown.from[1], shown.to[1])];
    for (let i = 0; i < 4; i++)
        assert.ok(Math.abs(shown.box[i] - ends[i]) <= 2, 'line ' + shown.box + ' between ' + shown.from + ' and ' + shown.to);
}

// resolves once count reposition callbacks have been answered
function repositionsAnswered(page, count) {
    return new Promise(function (resolve) {
        let seen = 0;
        page.on('response', function (response) {
            if (/__CALLBACKPARAM=0/.test(response.request().postData() || '') && ++seen == count) resolve();
        });
    });
}

test('each link shows once, from parent to child, in its own colour, type and decoration', async function () {
    const page = await openBrowserPage(started.browser, started.example.base + '/Default.aspx');
    const preloaded = await page.$$eval('#preload img', function (images) { return images.map(function (image) { return image.getAttribute('src'); }); });

    for (const [child, direction] of [['plan', 'up'], ['build', 'down']]) {
        const direct = await link(page, 'start', child);
        assert.strictEqual(direct.shown, 1);
        assertJoins(direct);
        assert.match(direct.src, new RegExp('col=333333&dir=' + direction + '&box=\\d+&deco=0&wid=1$'));
        assert.ok(preloaded.includes(direct.src), direct.src + ' is preloaded');
        assert.match(direct.arrow, /col=333333&dir=up&.*arrow=true/);
        assert.ok(direct.loaded);
    }

    const rightAngle = await link(page, 'build', 'test');
    assert.strictEqual(rightAngle.shown, 1);
    assertJoins(rightAngle);
    assert.match(rightAngle.src, /transparent=true/);
    assert.match(rightAngle.border, /1px dotted rgb\(204, 0, 0\)/);
    assert.match(rightAngle.arrow, /col=CC0000&dir=up&.*arrow=true/);
    assert.deepStrictEqual(page.errors, []);
});

test('a dragged node takes its lines along, and the server keeps its new place and the diagram\'s offset', async function () {
    const page = await openBrowserPage(started.browser, started.example.base + '/Default.aspx');
    const answered = repositionsAnswered(page, 1);
    const diagram = await page.locator('#start').evaluate(function (node) { return node.offsetParent.getBoundingClientRect(); });

    await drag(page, '#plan', 60, 40, 6);

    assert.deepStrictEqual(await place(page, 'plan'), [100, 190]);
    assertJoins(await link(page, 'start', 'plan'));
    await answered;
    await page.reload();
    await waitForDragging(page);
    assert.deepStrictEqual(await place(page, 'plan'), [100, 190]);
    assert.match(await page.textContent('#log'), /NodeRepositioned Plan to 100,190/);
    assert.match(await page.textContent('#log'), new RegExp('DiagramInitialized at ' + Math.round(diagram.x) + ',' + Math.round(diagram.y)));
    assert.deepStrictEqual(page.errors, []);
});

test('locked children follow their parent along its axis, with their lines, and their places are kept', async function () {
    const page = await openBrowserPage(started.browser, started.example.base + '/Default.aspx');
    const answered = repositionsAnswered(page, 3);

    await drag(page, '#start', 40, 30, 5);

    const places = { start: [285, 40], plan: [80, 150], build: [470, 150], test: [300, 290] };
    for (const id in places)
        assert.deepStrictEqual(await place(page, id), places[id], id);
    for (const [parent, child] of [['start', 'plan'], ['start', 'build'], ['build', 'test']])
        assertJoins(await link(page, parent, child));
    await answered;
    await page.reload();
    await waitForDragging(page);
    for (const id in places)
        assert.deepStrictEqual(await place(page, id), places[id], id);
    assert.deepStrictEqual(page.errors, []);
});

test('a page drag moves every node and its lines, and the next one starts where it left them', async function () {
    const page = await openBrowserPage(started.browser, started.example.base + '/UpdatePanel.aspx');
    const diagram = await page.locator('#start').evaluate(function (node) { return node.offsetParent.getBoundingClientRect(); });

    for (const [dx, dy] of [[30, 20], [-10, 10]]) {
        await page.mouse.move(diagram.x + 580, diagram.y + 390);
        await page.mouse.down();
        for (let i = 1; i <= 10; i++)
            await page.mouse.move(diagram.x + 580 + dx * i / 10, diagram.y + 390 + dy * i / 10);
        await page.mouse.up();
    }

    const places = { start: [265, 40], plan: [60, 180], build: [450, 180], test: [320, 320] };
    for (const id in places)
        assert.deepStrictEqual(await place(page, id), places[id], id);
    for (const [parent, child] of [['start', 'plan'], ['start', 'build'], ['build', 'test']])
        assertJoins(await link(page, parent, child));
    assert.deepStrictEqual(page.errors, []);
});
