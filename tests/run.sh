#!/usr/bin/env bash
# Builds the launcher and the stand-in client into out/, then starts the launcher in temporary
# folders: with no server answering, and against a copy of the stand-in update server on loopback.
set -u
cd "$(dirname "$0")/.."
dotnet build src -c Release -o out >/dev/null && dotnet build stubs/SNLLTS -c Release -o out >/dev/null || exit 1
pass=0 fail=0
check() { if eval "$2"; then pass=$((pass + 1)); else fail=$((fail + 1)); echo "FAIL: $1"; fi; }
launch() { cp out/Lanvotix.exe out/SNLLTS.exe "$1" && (cd "$1" && xvfb-run -a mono Lanvotix.exe 2>&1); }
started='[[ $log == *"SNLLTS started with: Lanvotix" ]]'

a=$(mktemp -d) b=$(mktemp -d) c=$(mktemp -d) w=$(mktemp -d)
echo old > $a/SNLLTS.exe.config; echo old > $b/SNLLTS.exe.config; echo new > $b/SNLLTS.txt
log=$(launch $a)
check "default list kept, error printed, client started" 'grep -q updates.example/WebContainer/SNLLTS/ $a/UpdateList.xml &&
  tr -d " \n" <$a/UpdateList.xml | grep -q "<LastUpdateTime></LastUpdateTime>" && ! grep -q "<File " $a/UpdateList.xml &&
  grep -v SNLLTS <<<"$log" | grep -q . && eval "$started"'
log=$(launch $b)
check "config kept without SNLLTS.txt" '[ "$(cat $a/SNLLTS.exe.config)" = old ]'
check "SNLLTS.txt replaces config" '[ "$(cat $b/SNLLTS.exe.config)" = new ] && [ ! -e $b/SNLLTS.txt ] && eval "$started"'

cp -r stubs/WebContainer/SNLLTS $w; echo extra > $w/SNLLTS/Extra.txt
sed -i 's#<File .*#&<File Name="Extra.txt" Ver="1" />#' $w/SNLLTS/UpdateList.xml
python3 -m http.server 8765 --bind 127.0.0.1 --directory $w 2>>$w.log >/dev/null & srv=$!
trap 'kill $srv' EXIT
until (: >/dev/tcp/127.0.0.1/8765) 2>/dev/null; do sleep 0.2; done
sed 's#https://updates.example/WebContainer#http://127.0.0.1:8765#' $a/UpdateList.xml >$c/UpdateList.xml
: >$w.log; log=$(launch $c)
check "update delivered" 'cmp -s $c/SNLLTS.exe.config $w/SNLLTS/SNLLTS.txt && [ ! -e $c/SNLLTS.txt ] &&
  cmp -s $c/Extra.txt $w/SNLLTS/Extra.txt && grep -q "10:00:00" $c/UpdateList.xml && grep -q Extra.txt $c/UpdateList.xml && eval "$started"'
sed -i 's/Ver="1"/Ver="2"/' $w/SNLLTS/UpdateList.xml; echo extra2 >$w/SNLLTS/Extra.txt
: >$w.log; log=$(launch $c)
check "same LastUpdateTime downloads nothing" '[ "$(grep -c GET $w.log)" = 1 ]'
sed -i 's/10:00:00/11:00:00/' $w/SNLLTS/UpdateList.xml
: >$w.log; log=$(launch $c)
check "changed file alone" '[ "$(grep -c GET $w.log)" = 2 ] && cmp -s $c/Extra.txt $w/SNLLTS/Extra.txt'
sed -i 's/11:00:00/12:00:00/; s#<File .*#&<File Name="Gone.txt" Ver="1" />#' $w/SNLLTS/UpdateList.xml
log=$(launch $c)
check "missing file leaves local list" 'grep -q "11:00:00" $c/UpdateList.xml && ! grep -q Gone.txt $c/UpdateList.xml && eval "$started"'
echo "$pass passed, $fail failed"
((fail == 0))
