#!/usr/bin/env bash
# Builds everything and runs all the tests under Mono, with MariaDB and the SQL Server stand-in started.
source "$(dirname "$0")/common.sh"
install_packages mono-complete libgdiplus mariadb-server
start_mariadb
start_standin /tmp/elretra-tests.db
dotnet test tests/ELRETRA.Tests "$@"
