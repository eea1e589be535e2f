#!/bin/sh
# Serves the page as `make start` does, with one more employee whose first name is the page's
# quoted string, and checks its three jobs.
cd "$(dirname "$0")/.."
python3 stubs/sqlserver.py stubs/northwind.sql tests/quoted.sql & db=$!
fastcgi-mono-server4 --applications=/:src --socket=tcp:127.0.0.1:9000 & host=$!
nginx -c "$PWD/nginx.conf" & web=$!
for try in $(seq 60); do
    page=$(curl -sf http://127.0.0.1:8080/Default.aspx) && break
    sleep 2
done
kill $db $host $web
passed=0 failed=0
check() {
    got=$(echo "$page" | grep -o "$2" | tr '\n' ' ')
    if [ "$got" = "$3" ]; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAIL: $1: $got"; fi
}
check employees 'Employee: [^<]*<br />' "Employee: Nancy Davolio<br /> Employee: Andrew Fuller<br /> \
Employee: Janet Leverling<br /> Employee: Nancy&#39; OR &#39;1&#39;=&#39;1 Quoted<br /> "
check "ALFKI's order history" 'Product: [^<]*' "Product: Chai Total: 15 Product: Chang&#39;s Total: 20 "
check "trace of the name lookup" 'Employee:&nbsp;[^<]*' \
    "Employee:&nbsp;Nancy&#39;&nbsp;OR&nbsp;&#39;1&#39;=&#39;1&nbsp;Quoted "
echo "$passed passed, $failed failed"
[ $failed -eq 0 ]
