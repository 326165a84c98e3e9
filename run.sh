#!/usr/bin/env bash
# ./run.sh start | stop | test -- builds and runs the service on 127.0.0.1 (runs as root).
set -eu
cd "$(dirname "$0")"
ROOT=$(pwd)
RUN=$ROOT/.run
URL=http://127.0.0.1:8080/Service1.svc/Payment_Status

install() {
    command -v mono >/dev/null && command -v fastcgi-mono-server4 >/dev/null && command -v nginx >/dev/null \
        && command -v mariadbd >/dev/null && return
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete mono-fastcgi-server4 nginx-light mariadb-server
}

wait_for() {
    for i in $(seq 60); do
        eval "$1" >/dev/null 2>&1 && return
        sleep 1
    done
    echo "not up: $1" >&2
    exit 1
}

start() {
    install
    dotnet build PaymentStatus.slnx
    mkdir -p "$RUN"

    local fresh=
    if [ ! -d "$RUN/db" ]; then
        mariadb-install-db --user=root --datadir="$RUN/db" >"$RUN/db-install.log"
        fresh=1
    fi
    mariadbd --user=root --datadir="$RUN/db" --socket="$RUN/db.sock" --bind-address=127.0.0.1 --port=3306 \
        --pid-file="$RUN/db.pid" >"$RUN/db.log" 2>&1 &
    wait_for "mariadb -uroot --socket=$RUN/db.sock -e 'SELECT 1'"
    if [ -n "$fresh" ]; then
        mariadb -uroot --socket="$RUN/db.sock" <<SQL
CREATE DATABASE paymentstatus;
CREATE USER 'paymentstatus'@'127.0.0.1' IDENTIFIED BY 'paymentstatus';
GRANT ALL ON paymentstatus.* TO 'paymentstatus'@'127.0.0.1';
SQL
        mariadb -uroot --socket="$RUN/db.sock" paymentstatus <src/schema.sql
    fi

    mono stubs/CoreStub/bin/Debug/net48/CoreStub.exe stubs/CoreStub/data.json >"$RUN/stub.log" 2>&1 &
    echo $! >"$RUN/stub.pid"

    fastcgi-mono-server4 /applications=/:"$ROOT/src" /socket=tcp:127.0.0.1:9000 >"$RUN/fastcgi.log" 2>&1 &
    echo $! >"$RUN/fastcgi.pid"

    cat >"$RUN/nginx.conf" <<CONF
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events {}
http {
    access_log $RUN/nginx-access.log;
    server {
        listen 127.0.0.1:8080;
        root $ROOT/src;
        location / {
            fastcgi_pass 127.0.0.1:9000;
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
        }
    }
}
CONF
    nginx -c "$RUN/nginx.conf"
    wait_for "curl -sf http://127.0.0.1:8080/Service1.svc"
    echo "Service up: $URL"
}

stop() {
    for name in nginx fastcgi stub db; do
        if [ -f "$RUN/$name.pid" ]; then
            pid=$(cat "$RUN/$name.pid")
            kill "$pid" 2>/dev/null || true
            while kill -0 "$pid" 2>/dev/null; do sleep 0.2; done
            rm -f "$RUN/$name.pid"
        fi
    done
}

case "${1:-}" in
    start) start ;;
    stop) stop ;;
    test)
        start
        status=0
        dotnet test --no-build tests/PaymentStatus.Tests/PaymentStatus.Tests.csproj || status=$?
        stop
        exit $status
        ;;
    *) echo "usage: $0 start|stop|test" >&2; exit 2 ;;
esac
