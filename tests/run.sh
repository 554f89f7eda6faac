#!/usr/bin/env bash
# End-to-end tests: starts the page through run.sh on its own port with a fresh sample database,
# opens it and posts the form as a browser does, then reads the labels and the rows with sqlite3.
cd "$(dirname "$0")/.."
PORT=${TEST_PORT:-8090}
U=http://127.0.0.1:$PORT/sysDataTransfer.aspx
db=src/App_Data/sysDataTransfer.db
t=$(mktemp -d)
rm -f $db
PORT=$PORT bash run.sh > $t/run.log 2>&1 & server=$!
trap 'kill $server; wait $server; rm -rf $t' EXIT
for i in $(seq 60); do
    curl -sf -o /dev/null -m 120 $U && break
    kill -0 $server 2>/dev/null || break
    sleep 2
done
curl -sf -o /dev/null $U || { cat $t/run.log; echo "0 passed, 1 failed"; exit 1; }

is() { [ "$1" = "$2" ] || { echo "  expected [$2], got [$1]"; ok=0; }; }
has() { grep -qF -- "$1" <<<"$page" || { echo "  no [$1] in the page"; ok=0; }; }
lacks() { ! grep -qF -- "$1" <<<"$page" || { echo "  [$1] in the page"; ok=0; }; }
sql() { sqlite3 $db "$1"; }
open() { rm -f $t/cj; page=$(curl -s -c $t/cj -b $t/cj "$U$1"); }
# the name of a row's checkbox as the page renders it: box TABLE chkSelect|chkOver
box() { grep "<td>$1</td>" <<<"$page" | grep -o "GridView1\$ctl[0-9]*\$$2"; }
label() { grep "<td>$1</td>" <<<"$page" | grep -o 'lab_msg_[0-9]*">[^<]*' | cut -d'>' -f2; }
# posts the opened page's form with 結轉 pressed and the given fields
post() {
    local f args=()
    for f in __VIEWSTATE __EVENTVALIDATION; do
        args+=(--data-urlencode "$f=$(grep -o "id=\"$f\" value=\"[^\"]*" <<<"$page" | cut -d'"' -f4)")
    done
    for f in "$@"; do args+=(--data-urlencode "$f"); done
    page=$(curl -s -c $t/cj -b $t/cj $U "${args[@]}" --data-urlencode "Button1=結轉")
}

test_open() {
    local y=$(($(date +%Y) - 1911))
    open
    has "<td>acBudget</td>"; has "<td>acHoliday</td>"; lacks "acClosing"
    has "value=\"$((y - 1))\" name=\"txt_syear\""; has "value=\"$y\" name=\"txt_dyear\""
    is "$(grep -c "onMouseOver=\"this.style.backgroundColor=&#39;#FFFFD7&#39;\"" <<<"$page")" 2
    open "?tableName=acHoliday"
    has "<td>acHoliday</td>"; lacks "acBudget"
}

test_transfer() {
    open
    post txt_syear=114 txt_dyear=115 "$(box acBudget chkSelect)=on" "$(box acHoliday chkSelect)=on"
    is "$(label acBudget)" "115年已成功結轉2筆！"
    is "$(label acHoliday)" "115年已成功結轉2筆！"
    is "$(sql "SELECT bgItem, bgAmount, bgYearNote, CreateUser, CreateDTime, ModifyUser, ModifyDTime > '2025-03-01 10:00:00'
               FROM acBudget WHERE bgYear = '115' ORDER BY bgItem")" \
       "$(printf '人事費|500000|含加班費|系統自動轉製|%s-01-01 00:00:00||1\n業務費|120000||系統自動轉製|%s-01-01 00:00:00||1' $(date +%Y) $(date +%Y))"
    is "$(sql "SELECT hdDate || hdName FROM acHoliday WHERE hdYear = '115' ORDER BY hdDate")" "$(printf '0101元旦\n1010國慶日')"
    is "$(sql "SELECT count(*) FROM acBudget WHERE bgYear = '114' AND CreateUser = 'amy'")" 2
    is "$(sql "SELECT count(*) FROM acHoliday WHERE hdYear = '114'")" 3
}

# nothing is transferred: rows already there, an empty year, an unticked row, a stopped configuration
test_refusals() {
    open
    post txt_syear=114 txt_dyear=115 "$(box acBudget chkSelect)=on"
    is "$(label acBudget)" "115年已有資料！"
    is "$(sql "SELECT count(*) FROM acBudget WHERE bgYear = '115'")" 2
    open; post txt_syear= txt_dyear=116 "$(box acBudget chkSelect)=on"
    has 'alert("請輸入來源年度");'
    open; post txt_syear=114 txt_dyear= "$(box acBudget chkSelect)=on"
    has 'alert("請輸入目的年度");'
    open; sql "UPDATE sysDataTransfer SET tsfStopFlag = '1' WHERE tsfTableID = 'acBudget'"
    post txt_syear=114 txt_dyear=116 "$(box acBudget chkSelect)=on"
    sql "UPDATE sysDataTransfer SET tsfStopFlag = NULL WHERE tsfTableID = 'acBudget'"
    is "$(label acBudget)" ""
    is "$(sql "SELECT (SELECT count(*) FROM acBudget WHERE bgYear = '116') + (SELECT count(*) FROM acHoliday WHERE hdYear = '116')")" 0
}

# overwrite deletes the earlier transfer's rows (acBudget) or the rows matching the filter (acHoliday)
test_overwrite() {
    sql "INSERT INTO acBudget VALUES ('115', '設備費', 1, NULL, 'bob', NULL, NULL, NULL);
         INSERT INTO acHoliday VALUES ('115', '0404', '兒童節', 'F'), ('115', '0505', '補假', 'M');
         UPDATE acBudget SET bgAmount = 510000 WHERE bgYear = '114' AND bgItem = '人事費'"
    open
    post txt_syear=114 txt_dyear=115 "$(box acBudget chkSelect)=on" "$(box acBudget chkOver)=on" \
         "$(box acHoliday chkSelect)=on" "$(box acHoliday chkOver)=on"
    is "$(label acBudget)" "115年已成功結轉2筆！"
    is "$(label acHoliday)" "115年已成功結轉2筆！"
    is "$(sql "SELECT bgItem || bgAmount || CreateUser FROM acBudget WHERE bgYear = '115' ORDER BY bgItem")" \
       "$(printf '人事費510000系統自動轉製\n業務費120000系統自動轉製\n設備費1bob')"
    is "$(sql "SELECT hdDate FROM acHoliday WHERE hdYear = '115' ORDER BY hdDate")" "$(printf '0101\n0505\n1010')"
    # the source year has an item entered by hand in the destination year too: the insert fails
    # and the deleted rows come back
    sql "INSERT INTO acBudget (bgYear, bgItem) VALUES ('114', '設備費')"
    open
    post txt_syear=114 txt_dyear=115 "$(box acBudget chkSelect)=on" "$(box acBudget chkOver)=on"
    lacks "成功結轉"
    is "$(sql "SELECT count(*) FROM acBudget WHERE bgYear = '115'")" 3
}

passed=0 failed=0
for test in test_open test_transfer test_refusals test_overwrite; do
    ok=1; $test
    if [ $ok = 1 ]; then echo "ok $test"; passed=$((passed + 1)); else echo "FAIL $test"; failed=$((failed + 1)); fi
done
echo "$passed passed, $failed failed"
[ $failed = 0 ]
