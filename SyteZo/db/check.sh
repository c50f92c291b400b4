#!/usr/bin/env bash
# Carga schema.sql en un MariaDB local nuevo y comprueba con sqlcheck cada sentencia SQL
# del código C# de SyteZo/src. Se ejecuta desde la raíz del repositorio (como root):
#   bash SyteZo/db/check.sh
# SHARED_DIR (por defecto ../shared) es la carpeta que contiene sqlcheck.
# Base de datos, usuario y contraseña se leen de SyteZo/src/App.config (cadena "SyteZo");
# la base se borra y se vuelve a crear en cada ejecución.
set -euo pipefail

cd "$(dirname "$0")/../.."
SHARED_DIR="${SHARED_DIR:-../shared}"
export PATH="$PATH:/usr/sbin:/sbin"

# Datos de conexión del programa
conn=$(grep -o 'name="SyteZo" connectionString="[^"]*"' SyteZo/src/App.config | sed 's/.*connectionString="//; s/"$//')
field() { printf '%s\n' "$conn" | tr ';' '\n' | sed -n "s/^$1=//Ip" | head -n1; }
DB=$(field DATABASE)
DB_USER=$(field UID)
DB_PASS=$(field PASSWORD)
if [ -z "$DB" ] || [ -z "$DB_USER" ]; then
    echo "check.sh: no se encontró la cadena de conexión SyteZo en App.config" >&2
    exit 1
fi

# Servidor MariaDB (paquetes de Debian)
if ! command -v mariadbd >/dev/null 2>&1; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server >/dev/null
fi

if ! mariadb-admin ping --silent >/dev/null 2>&1; then
    service mariadb start >/dev/null 2>&1 || true
    if ! mariadb-admin ping --silent >/dev/null 2>&1; then
        mkdir -p /run/mysqld
        chown mysql:mysql /run/mysqld 2>/dev/null || true
        (mysqld_safe >/dev/null 2>&1 &)
    fi
    for _ in $(seq 1 60); do
        mariadb-admin ping --silent >/dev/null 2>&1 && break
        sleep 1
    done
fi
mariadb-admin ping --silent >/dev/null

# Base nueva y usuario del programa, con el modo SQL que el README pide al servidor
mariadb <<SQL
SET GLOBAL sql_mode = 'STRICT_TRANS_TABLES,ERROR_FOR_DIVISION_BY_ZERO,NO_ENGINE_SUBSTITUTION';
DROP DATABASE IF EXISTS \`$DB\`;
CREATE DATABASE \`$DB\` CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
CREATE OR REPLACE USER '$DB_USER'@'localhost' IDENTIFIED BY '$DB_PASS';
CREATE OR REPLACE USER '$DB_USER'@'127.0.0.1' IDENTIFIED BY '$DB_PASS';
GRANT ALL PRIVILEGES ON \`$DB\`.* TO '$DB_USER'@'localhost';
GRANT ALL PRIVILEGES ON \`$DB\`.* TO '$DB_USER'@'127.0.0.1';
SQL

mariadb "$DB" < SyteZo/db/schema.sql

# El usuario del programa entra por TCP, como lo hará SelviViaApp
mariadb -h 127.0.0.1 -P 3306 -u "$DB_USER" -p"$DB_PASS" "$DB" -e 'SELECT 1' >/dev/null

python3 "$SHARED_DIR/sqlcheck" SyteZo/src "$DB"
