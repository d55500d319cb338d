// Stand-in for the application's web server: started as `server.js <port> --no-open`, it answers
// every request with a small HTML page on all local addresses and opens no browser.
const http = require("http");
http.createServer((req, res) => {
  res.writeHead(200, { "Content-Type": "text/html" });
  res.end("<html><body><h1>PDF Studio</h1></body></html>\n");
}).listen(Number(process.argv[2]));
