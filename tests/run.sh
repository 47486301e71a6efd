#!/usr/bin/env bash
# Builds the tool and the stand-in, then runs the built tool as a user would: one check a job.
cd "$(dirname "$0")/.."
tmp=$(mktemp -d)
trap 'kill -9 $(jobs -p) 2>/dev/null; rm -rf "$tmp"' EXIT
dotnet build src -v q -nologo >/dev/null && dotnet build stubs/closed-program -o "$tmp/stub" -v q -nologo >/dev/null || exit 1
name=$(basename "$tmp"/stub/*.dll .dll) # the process name the tool looks for
pass=0 fail=0
tool() { out=$(timeout 30 dotnet run --project src --no-build); code=$?; }
# Waits up to 5 s for a started process to end, keeping its exit status in st; kills it if not.
gone() {
	for i in {1..50}; do kill -0 $1 2>/dev/null || { wait $1; st=$?; return 0; }; sleep 0.1; done
	kill -9 $1; wait $1; return 1
}
result() { if [ $1 = 0 ]; then pass=$((pass + 1)); else fail=$((fail + 1)); echo "FAIL: $2"; printf '%s\n' "$out"; fi; }

tool
[[ $code = 0 && $out = *"communication pipe."* && $out = *"processes detected!"* ]]
result $? "nothing running"

"$tmp/stub/$name" & stub=$!
for i in {1..50}; do [ -S "${TMPDIR:-/tmp}/CoreFxPipe_actisync" ] && break; sleep 0.1; done
tool
gone $stub && [[ $st = 0 && $code = 0 ]]
result $? "close over the pipe"

cp /bin/sleep "$tmp/$name"
"$tmp/$name" 60 & a=$!
"$tmp/$name" 60 & b=$!
tool
gone $a && gone $b && [[ $code = 0 && $out = *"close successful."* ]]
result $? "kill the copies that ignore the pipe"

echo "$pass passed, $fail failed"
[ $fail = 0 ]
