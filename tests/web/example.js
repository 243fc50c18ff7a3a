// The fixture: starts the example with the README's start command on a free port, waits until it
// answers, and stops it again; a page opened as a browser would, for posting client callbacks; and
// Debian's Chromium, headless, for the pages themselves.
const test = require('node:test');
const { spawn } = require('node:child_process');
const { chromium } = require('playwright-core');
const net = require('node:net');
const path = require('node:path');

function freePort() {
    return new Promise(function (resolve) {
        const server = net.createServer();
        server.listen(0, '127.0.0.1', function () {
            const port = server.address().port;
            server.close(function () { resolve(port); });
        });
    });
}

async function startExample() {
    const port = await freePort();
    const child = spawn(path.join(__dirname, '..', '..', 'example', 'serve'), [String(port)], { detached: true, stdio: ['ignore', 'ignore', 'inherit'] });
    const exited = new Promise(function (resolve) { child.on('exit', resolve); });
    const example = {
        base: 'http://127.0.0.1:' + port,
        stop: function () { process.kill(-child.pid, 'SIGTERM'); return exited; }
    };
    for (let i = 0; i < 300; i++) {
        try {
            if ((await fetch(example.base + '/Default.aspx')).ok) return example;
        } catch (e) { }
        await new Promise(function (resolve) { setTimeout(resolve, 500); });
    }
    await example.stop();
    throw new Error('the example did not answer on port ' + port);
}

// A page with its own session cookie, as one browser tab holds it.
async function openPage(url, cookie) {
    const response = await fetch(url, { headers: cookie ? { cookie: cookie } : {} });
    const page = {
        url: url,
        html: await response.text(),
        cookie: cookie || response.headers.getSetCookie().map(function (c) { return c.split(';')[0]; }).join('; ')
    };
    const viewState = /id="__VIEWSTATE" value="([^"]*)"/.exec(page.html)[1];
    // posts a client callback as WebForm_DoCallback does, and gives back the callback's result
    page.callback = async function (target, argument) {
        const reply = await fetch(url, {
            method: 'POST',
            headers: { cookie: page.cookie, 'content-type': 'application/x-www-form-urlencoded' },
            body: new URLSearchParams({ __VIEWSTATE: viewState, __CALLBACKID: target, __CALLBACKPARAM: argument }).toString()
        });
        return { status: reply.status, text: await reply.text() };
    };
    page.reload = function () { return openPage(url, page.cookie); };
    return page;
}

// Starts the example and the browser before a file's tests, and stops both after them.
function startExampleAndBrowser() {
    const started = {};
    test.before(async function () {
        started.example = await startExample();
        started.browser = await chromium.launch({ executablePath: '/usr/bin/chromium',
            args: ['--no-sandbox', '--disable-gpu', '--disable-background-networking', '--disable-component-update', '--disable-sync'] });
    });
    test.afterEach(async function () {
        for (const context of started.browser.contexts())
            await context.close();
    });
    test.after(async function () {
        await started.browser.close();
        await started.example.stop();
    });
    return started;
}

// A page in a fresh browser context (its own session), loaded once its start-up callback has been
// answered and its nodes can be dragged. Its script errors gather in page.errors.
async function openBrowserPage(browser, url) {
    const page = await (await browser.newContext()).newPage();
    page.errors = [];
    page.on('pageerror', function (error) { page.errors.push(error.message); });
    page.on('console', function (message) {
        if (message.type() == 'error' && !/favicon/.test(message.location().url)) page.errors.push(message.text());
    });
    const initialized = page.waitForResponse(function (response) { return /__CALLBACKPARAM=7/.test(response.request().postData() || ''); });
    await page.goto(url);
    await initialized;
    await waitForDragging(page);
    return page;
}

function waitForDragging(page) {
    return page.waitForFunction(function () { return document.getElementById('start').onmousedown; });
}

// the node's left and top, as its style has them
function place(page, nodeId) {
    return page.evaluate(function (id) {
        const node = document.getElementById(id);
        return [parseInt(node.style.left), parseInt(node.style.top)];
    }, nodeId);
}

// Drags with the mouse from the centre of the element by dx, dy, in steps.
async function drag(page, selector, dx, dy, steps) {
    const box = await page.locator(selector).boundingBox();
    const x = Math.round(box.x + box.width / 2), y = Math.round(box.y + box.height / 2);
    await page.mouse.move(x, y);
    await page.mouse.down();
    for (let i = 1; i <= steps; i++)
        await page.mouse.move(x + Math.round(dx * i / steps), y + Math.round(dy * i / steps));
    await page.mouse.up();
}

// The link between two nodes: how many of its two image pairs show, and the shown pair's line and
// arrow, beside the two nodes' centres.
function link(page, parentId, childId) {
    return page.evaluate(function (ids) {
        function centre(id) {
            const node = document.getElementById(id);
            return [node.offsetLeft + node.offsetWidth / 2, node.offsetTop + node.offsetHeight / 2];
        }
        const pairs = [ids[0] + 'ParentOf' + ids[1], ids[1] + 'ChildOf' + ids[0]].map(function (id) { return document.getElementById(id); });
        const shown = pairs.filter(function (line) { return line.style.visibility == 'visible'; });
        const line = shown[0], arrow = document.getElementById(line.id + 'Arrow');
        return {
            shown: shown.length,
            src: line.getAttribute('src'),
            loaded: line.complete && line.naturalWidth > 0 && arrow.complete && arrow.naturalWidth > 0,
            box: [line.offsetLeft, line.offsetTop, line.offsetLeft + line.offsetWidth, line.offsetTop + line.offsetHeight],
            border: getComputedStyle(line).borderTop + ' ' + getComputedStyle(line).borderBottom + ' ' + getComputedStyle(line).borderLeft + ' ' + getComputedStyle(line).borderRight,
            arrow: arrow.style.visibility == 'visible' ? arrow.getAttribute('src') : null,
            from: centre(ids[0]),
            to: centre(ids[1])
        };
    }, [parentId, childId]);
}

module.exports = { startExample: startExample, openPage: openPage, startExampleAndBrowser: startExampleAndBrowser, openBrowserPage: openBrowserPage,
    waitForDragging: waitForDragging, place: place, drag: drag, link: link };
