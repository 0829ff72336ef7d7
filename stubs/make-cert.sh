#!/usr/bin/env bash
# Stand-in for `netsh http add sslcert`, which binds the agent's certificate to port 50882 on
# Windows: makes a self-signed certificate for localhost with openssl and puts it where Mono's
# HttpListener reads the certificate of port 50882 when the listener starts. It also writes the
# same certificate as HyperVAgent.pfx, with the password that Installer1 opens it with, into the
# agent's output folder, where the installer loads it from.
set -euo pipefail
port=50882
dir="${XDG_CONFIG_HOME:-$HOME/.config}/.mono/httplistener"
mkdir -p "$dir"
work=$(mktemp -d)
trap 'rm -rf "$work"' EXIT
openssl req -x509 -newkey rsa:2048 -nodes -keyout "$work/key.pem" -out "$work/cert.pem" -days 365 \
    -subj "/CN=localhost" -addext "subjectAltName=DNS:localhost,IP:127.0.0.1" 2>/dev/null
openssl x509 -in "$work/cert.pem" -outform DER -out "$dir/$port.cer"
openssl rsa -in "$work/key.pem" -outform PVK -pvk-none -out "$dir/$port.pvk" 2>/dev/null
agent="$(cd "$(dirname "$0")/.." && pwd)/HyperVAgent/src/bin/Debug/net48"
mkdir -p "$agent"
openssl pkcs12 -export -in "$work/cert.pem" -inkey "$work/key.pem" -name "Hyper-V Agent" \
    -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1 \
    -passout 'pass:<PFX_PASSWORD>' -out "$agent/HyperVAgent.pfx"
echo "certificate for port $port written to $dir and $agent/HyperVAgent.pfx"
