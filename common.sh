# Shared by test.sh and start.sh: Debian packages, MariaDB and the SQL Server stand-in.
set -euo pipefail
cd "$(dirname "${BASH_SOURCE[0]}")"
export MONO_IOMAP=all

install_packages() {
    local missing=()
    for package in "$@"; do
        dpkg -s "$package" >/dev/null 2>&1 || missing+=("$package")
    done
    if [ ${#missing[@]} -gt 0 ]; then
        apt-get update
        DEBIAN_FRONTEND=noninteractive apt-get install -y "${missing[@]}"
    fi
}

# MariaDB on 127.0.0.1:3306 (Debian's init script; no systemd here), with the tests' database and user
start_mariadb() {
    mariadb -e 'select 1' >/dev/null 2>&1 || service mariadb start
    mariadb -e "create database if not exists elretra_test;
        create user if not exists 'elretra'@'%' identified by 'mysql';
        grant all on elretra_test.* to 'elretra'@'%';"
}

# The SQL Server stand-in on 127.0.0.1:1433 (user sa, password sa) on a new SQLite file ($1),
# with the program's schema; stopped when the calling script ends
start_standin() {
    dotnet build -c Release -v q stubs/SqlServerStub
    rm -f "$1"
    dotnet stubs/SqlServerStub/bin/Release/net10.0/SqlServerStub.dll 1433 "$1" sa sa ELRETRA/schema.sql &
    STANDIN=$!
    trap 'kill $STANDIN' EXIT
    for _ in $(seq 100); do
        kill -0 "$STANDIN" 2>/dev/null || break
        (echo >/dev/tcp/127.0.0.1/1433) 2>/dev/null && return 0
        sleep 0.2
    done
    echo "the SQL Server stand-in did not start" >&2
    return 1
}
