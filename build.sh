#!/usr/bin/env bash
# Compila la solución completa y comprueba el SQL del programa contra el esquema en una MariaDB local.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build SelviVia.sln -c Release
bash SyteZo/db/check.sh
