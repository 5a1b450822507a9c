#!/bin/bash
# Builds Setup.exe and runs it under Mono, HOME in a temporary folder; the last line is "N passed, N failed".
cd "$(dirname "$0")/.."; t=$(mktemp -d); export HOME=$t XDG_DATA_HOME=$t/data; pass=0 fail=0
parent="$t/data/Bluefield Apps/rd-espana" app="$parent/QA-app"
# ok EXIT EXPECTED NAME CONDITION
ok() { if [ "$1" = "$2" ] && eval "$4"; then pass=$((pass+1)); else fail=$((fail+1)); echo "FAIL: $3 (exit $1)"; fi; }
# build DIR [ENTRY...]: Setup.exe in $t/DIR, with a payload of the given entries, or else the stubs one
build() { p=(); [ $# -gt 1 ] && { python3 -c 'import sys,zipfile; z=zipfile.ZipFile(sys.argv[1],"w"); [z.writestr(n,"x") for n in sys.argv[2:]]' "$t/$1.zip" "${@:2}"; p=(-p:Payload="$t/$1.zip"); }
  dotnet build -c Release -nologo -v q "${p[@]}" -o "$t/$1" >"$t/$1.log" || { cat "$t/$1.log"; exit 1; }; }
old() { rm -rf "$t/data" "$t/Desktop"; mkdir -p "$app"; touch "$app/marker"; }

build stub
mono "$t/stub/Setup.exe" --qa-test "$t/q"; ok $? 0 "--qa-test unpacks into a new folder" '[ -f "$t/q/PelvaRen.exe" ]'
mkdir "$t/e"; mono "$t/stub/Setup.exe" --qa-test "$t/e"; ok $? 1 "--qa-test refuses an existing folder" '[ -z "$(ls -A "$t/e")" ]'
old; mono "$t/stub/Setup.exe" --install-qa; ok $? 1 "--install-qa rolls back when the shortcut fails" \
  '[ -f "$app/marker" ] && [ ! -e "$app/PelvaRen.exe" ] && ! ls -d "$parent"/QA-backup-* 2>/dev/null'
rm -rf "$t/data"; timeout 120 xvfb-run -a bash -c 'mono "$0" & w=$(timeout 60 xdotool search --sync --name "GOLD QA" 2>/dev/null | head -1)
  xdotool key --window "$w" Escape 2>/dev/null; wait $!' "$t/stub/Setup.exe"; ok $? 0 "Cancel in the confirm dialog installs nothing" '[ ! -e "$t/data/Bluefield Apps" ]'

# "../q2" shares the prefix "q" of the target folder, so it also needs the trailing separator to be caught
build bad ../q2/outside; mono "$t/bad/Setup.exe" --qa-test "$t/d/q"; ok $? 1 "--qa-test refuses an entry outside the folder" '[ ! -e "$t/d/q2" ]'
build noexe readme.txt; old; mono "$t/noexe/Setup.exe" --install-qa; ok $? 1 "--install-qa refuses a payload without the app" \
  '[ "$(ls "$app")" = marker ] && [ ! -e "$t/Desktop" ]' # stopped before the shortcut step

rm -rf "$t"; echo "$pass passed, $fail failed"; [ $fail = 0 ]
