// The fixture: starts the example with the README's start command on a free port, waits until it
// answers, and stops it again; and a page opened as a browser would, for posting client callbacks.
const { spawn } = require('node:child_process');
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

module.exports = { startExample: startExample, openPage: openPage };
