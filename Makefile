build:
	mkdir -p src/bin
	mcs -target:library -out:src/bin/Day16___DataSet.dll -r:System.Web -r:System.Data -r:System.Configuration src/Default.aspx.cs

start: build
	python3 stubs/sqlserver.py stubs/northwind.sql & \
	fastcgi-mono-server4 --applications=/:src --socket=tcp:127.0.0.1:9000 & \
	nginx -c $(CURDIR)/nginx.conf

test: build
	sh tests/page.sh

.PHONY: build start test
