#!/bin/sh
# Stand-in for a Microsoft Reporting Services install, which can't run here: it writes only what
# the installer reads of one, the registry values (into Mono's registry store) and the Bin folder.
# Usage: stubs/reporting-services.sh 8|9 FOLDER
set -e
dir=$(mkdir -p "$2" && cd "$2" && pwd)
win=$(printf %s "$dir" | tr / '\\')
reg="${MONO_REGISTRY_PATH:-/etc/mono/registry}/LocalMachine/software/microsoft/microsoft sql server"
value() {
    mkdir -p "$reg/$1"
    printf '<values><value name="%s" type="string">%s</value></values>\n' "$2" "$3" > "$reg/$1/values.xml"
}
case $1 in
9) value "reporting services/version" Version 9.00.1399.00
   value mssql.2/setup SQLPath "$win\\MSSQL.2\\MSSQL"
   mkdir -p "$dir/MSSQL.2/ReportServer/Bin" ;;
8) value "reporting services/version" Version 8.00.743.00
   value "80/reporting services" RSConfigFilePath "$win\\ReportServer\\RSReportServer.config"
   mkdir -p "$dir/ReportServer/Bin" ;;
*) echo "usage: $0 8|9 FOLDER" >&2; exit 1 ;;
esac
