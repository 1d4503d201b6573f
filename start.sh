#!/usr/bin/env bash
# Starts the SQL Server stand-in with the program's schema, then the service program; Enter stops both.
source "$(dirname "$0")/common.sh"
install_packages mono-complete libgdiplus mariadb-server
start_mariadb
dotnet build -c Release 002_ELRETRA
start_standin 002_ELRETRA/bin/Release/net48/ELRETRA.db
cd 002_ELRETRA/bin/Release/net48
mono ELRETRA.exe
