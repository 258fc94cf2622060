#!/usr/bin/env bash
# Part of the Reinf/eSocial stand-ins: makes a self-signed certificate whose subject is CN=NAME and
# puts it, with its private key, into Mono's certificate store of the current user (My), where
# AssinarEvento looks for it. Does nothing when the store already holds one. Usage: make-certificate.sh NAME
set -euo pipefail
name="$1"
if certmgr -list -c My 2>/dev/null | grep -F "CN=$name" >/dev/null; then exit 0; fi
dir=$(mktemp -d)
openssl req -x509 -newkey rsa:2048 -nodes -keyout "$dir/key.pem" -out "$dir/cert.pem" -days 3650 -subj "/CN=$name" 2>/dev/null
# Mono reads PKCS#12 with these older algorithms only.
openssl pkcs12 -export -in "$dir/cert.pem" -inkey "$dir/key.pem" -out "$dir/cert.pfx" -passout pass:stand-in -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1
certmgr -add -c -p stand-in My "$dir/cert.pfx" >/dev/null
rm -rf "$dir"
