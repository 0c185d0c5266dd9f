// Stand-in for the booking queue server that the service posts its JSON files to ([queue] Url).
// Usage: node stubs/queue.js PORT USER PWD OUTDIR
// Accepts a POST whose Basic auth matches USER:PWD, saves the body under the base name of its
// X-FileName header in OUTDIR and answers 200; wrong or missing credentials get 401.
'use strict';
const http = require('http');
const fs = require('fs');
const path = require('path');

const [port, user, pwd, outDir] = process.argv.slice(2);
const expected = 'Basic ' + Buffer.from(user + ':' + pwd).toString('base64');
fs.mkdirSync(outDir, { recursive: true });

http.createServer((req, res) => {
    const fileName = path.basename(String(req.headers['x-filename'] || '').replace(/\\/g, '/'));
    if (req.headers.authorization !== expected) {
        res.writeHead(401).end();
        return;
    }
    if (req.method !== 'POST' || !fileName) {
        res.writeHead(400).end();
        return;
    }
    const chunks = [];
    req.on('data', (chunk) => chunks.push(chunk));
    req.on('end', () => {
        fs.writeFileSync(path.join(outDir, fileName), Buffer.concat(chunks));
        console.log('queued ' + fileName);
        res.writeHead(200).end();
    });
}).listen(Number(port), '127.0.0.1', () => console.log('queue stand-in on port ' + port));
