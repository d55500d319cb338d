#!/bin/bash
# Builds the launcher and runs it as a user would, with stubs/ first on PATH, in an empty folder.
root=$(cd "$(dirname "$0")/.." && pwd)
out=$(mktemp -d) work=$(mktemp -d) bare=$(mktemp -d)
if fuser 5185/tcp >/dev/null 2>&1; then echo "port 5185 is already taken: stop what listens there first"; exit 1; fi
dotnet build "$root/src" -o "$out" -nologo -v q >"$work/build" || { cat "$work/build"; exit 1; }
cp "$root/stubs/server.js" "$out/"
ln -s "$root/stubs/xdg-open" "$bare/"
pass=0 fail=0

launch() { # $1: PATH for the launcher
  rm -f "$work/out" "$work/err"
  (cd "$work" && PATH="$1" "$out/PdfStudioLauncher" >"$work/out" 2>"$work/err"; echo $? >"$work/rc")
}
opened() { # waits for the browser stand-in to have written $1
  for i in $(seq 50); do grep -qF -- "$1" "$work/out" && return 0; sleep 0.1; done; return 1
}
check() {
  if eval "$2"; then pass=$((pass+1)); echo "ok: $1"; else fail=$((fail+1)); echo "FAIL: $1"; cat "$work/out" "$work/err"; fi
}

launch "$root/stubs:$PATH"
check "server down: started, then default browser shows its page" \
  '[ "$(cat $work/rc)" = 0 ] && curl -sf http://127.0.0.1:5185/ >/dev/null && opened "xdg-open http://localhost:5185/" && opened "PDF Studio"'

launch "$root/stubs:$PATH"
check "server up: reused, no second server" \
  'opened "xdg-open http://localhost:5185/" && sleep 0.5 && ! grep -q EADDRINUSE "$work/err"'

for b in 'C:\Program Files\Microsoft\Edge\Application\msedge.exe' 'C:\Program Files\Google\Chrome\Application\chrome.exe'; do
  printf '#!/bin/sh\necho "${0##*\\\\} $*"\n' >"$work/$b"; chmod +x "$work/$b"
done
launch "$root/stubs:$PATH"
check "browser: Edge in app mode, not Chrome nor the default browser" \
  'opened "msedge.exe --app=http://localhost:5185/" && sleep 0.5 && ! grep -qE "chrome.exe|xdg-open" "$work/out"'
rm -f "$work"/C:*
kill $(fuser 5185/tcp 2>/dev/null) 2>/dev/null # the server that the first test started
while fuser 5185/tcp >/dev/null 2>&1; do sleep 0.1; done

node -e 'require("http").createServer((q, s) => { s.statusCode = 404; s.end(); }).listen(5185)' & pid=$!
for i in $(seq 50); do curl -s http://127.0.0.1:5185/ >/dev/null && break; sleep 0.1; done
launch "$root/stubs:$PATH"
check "server answering 404: reused, no second server" \
  'opened "xdg-open http://localhost:5185/" && sleep 0.5 && ! grep -q EADDRINUSE "$work/err"'
kill $pid; wait $pid 2>/dev/null

launch "$bare:/usr/bin:/bin"
check "no node.exe: exits 0 and opens the default browser" \
  '[ "$(cat $work/rc)" = 0 ] && opened "xdg-open http://localhost:5185/"'

echo "$pass passed, $fail failed"
[ "$fail" = 0 ]
