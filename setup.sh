#!/usr/bin/env bash
# One-time setup of this machine for running the server under Mono (as root):
# - a certificate for https://localhost:PORT/, registered for the admin API port and trusted by
#   the user's certificate store (on Windows: bind a certificate to the port with
#   netsh http add sslcert);
# - hosts entries for the computers of the shipped directory (stubs/ActiveDirectory), on loopback
#   addresses, so that their names resolve both ways.
set -e
cd "$(dirname "$0")"
port=${1:-$(sed -n 's/.*key="Port" value="\([0-9]*\)".*/\1/p' Lanletec.Core.Server/App.config)}
registered="$HOME/.config/.mono/httplistener/$port.cer"
if [ ! -f "$registered" ]; then
    dir=$(mktemp -d)
    makecert -r -n "CN=localhost" -sv "$dir/localhost.pvk" -eku 1.3.6.1.5.5.7.3.1 "$dir/localhost.cer" >/dev/null
    httpcfg -add -port "$port" -cert "$dir/localhost.cer" -pvk "$dir/localhost.pvk"
    rm -rf "$dir"
fi
mkdir -p build
openssl x509 -inform DER -in "$registered" -out "build/localhost-$port.pem"
cert-sync --user "build/localhost-$port.pem" >/dev/null
echo "certificate for https://localhost:$port/ registered (build/localhost-$port.pem)"
for entry in "127.0.1.10 dc1.lanletec.test dc1" "127.0.1.11 fs1.lanletec.test fs1" "127.0.1.12 ws1.lanletec.test ws1"; do
    grep -q "^${entry%% *} " /etc/hosts || echo "$entry" >> /etc/hosts
done
