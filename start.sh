#!/usr/bin/env bash
# Starts the SQL Server stand-in with the program's schema, then the service program; Enter stops both.
source "$(dirname "$0")/common.sh"
install_packages mono-complete libgdiplus mariadb-server
start_mariadb
dotnet build -c Release ELRETRA
start_standin ELRETRA/bin/Release/net48/ELRETRA.db
cd ELRETRA/bin/Release/net48
mono ELRETRA.exe
