#!/bin/bash
# Builds activation.exe and the stub activation service, starts the service on 127.0.0.1,
# points the program's service address at it, and runs "mono activation.exe /Act" on a PC
# whose serial number is SERIAL (none given: the PC has no serial number).
# Usage: ./run.sh [SERIAL]    Result: run/registered.txt and run/registry (see README.md)
set -e
cd "$(dirname "$0")"
PORT=${PORT:-8731}
dotnet build -nologo -v q src >/dev/null
dotnet build -nologo -v q stubs/ActivationService >/dev/null
mkdir -p run/registry run/dmi
rm -f run/dmi/product_serial
if [ -n "$1" ]; then echo "$1" > run/dmi/product_serial; fi
mono stubs/ActivationService/bin/Debug/net48/ActivationService.exe http://127.0.0.1:$PORT/ run/registered.txt > run/service.log &
trap "kill $!" EXIT
until grep -q listening run/service.log; do kill -0 $!; sleep 0.2; done
sed -i "s#value=\"[^\"]*\"#value=\"http://127.0.0.1:$PORT/Activation.asmx\"#" src/bin/Debug/net48/activation.exe.config
(cd src/bin/Debug/net48 && MONO_REGISTRY_PATH="$OLDPWD/run/registry" DMI_ID_PATH="$OLDPWD/run/dmi" mono activation.exe /Act)
cat run/service.log
