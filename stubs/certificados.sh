#!/bin/bash
# Test certificates for the stand-ins (not real ICP-Brasil certificates), made with openssl:
#   ca.crt, ca.key, ca.pfx     test CA; the web-service stand-in issues its per-host server
#                              certificates from ca.key (or ca.pfx), so every host name works
#   server.crt/.key/.pfx       a server certificate for localhost and 127.0.0.1
#   client.pfx (+ .crt/.key)   stands for the company's A1 certificate (CNPJ in the subject)
#   serial.txt                 the client certificate's serial number (hex, as
#                              X509Certificate2.SerialNumber gives it), for NoSerieCertificado
# Then it installs them for Mono: the CA into the user's trust store (cert-sync --user) and
# client.pfx with its private key into the CurrentUser "My" store (certmgr), where the code looks
# the certificate up by serial number.
# Usage: bash stubs/certificados.sh [OUTDIR]   (default: stubs/certificados/out, git-ignored)
# Re-running is safe: existing files in OUTDIR are kept, and the store gets no duplicate (a
# different certificate with the same subject, from an earlier OUTDIR, is replaced).
# The last line printed is the client certificate's serial number.
set -euo pipefail

here=$(cd "$(dirname "$0")" && pwd)
out=${1:-$here/certificados/out}
senha=1234                                  # password of every .pfx made here
cn_cliente="EMPRESA TESTE LTDA:12345678000195"
cn_ca="AC TESTE stand-in"
cnpj=12345678000195
dias=3650
# Mono 6.8 cannot read PKCS#12 made with OpenSSL 3's defaults.
pfx_legado=(-certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1)

mkdir -p "$out"
cd "$out"

# A positive 16-byte serial without a leading zero byte, so openssl and .NET print it alike.
novo_serial() { printf '%X%s' $((RANDOM % 7 + 1)) "$(openssl rand -hex 16 | tr a-f A-F)" | cut -c1-32; }

if [ ! -f ca.key ] || [ ! -f ca.crt ]; then
  # Each CA gets its own name: cert-sync files trusted certificates by subject hash, and a new
  # CA with an earlier one's name would not get in.
  ca_serial=$(novo_serial)
  openssl req -x509 -newkey rsa:2048 -sha256 -nodes -days "$dias" \
    -keyout ca.key -out ca.crt -set_serial "0x$ca_serial" \
    -subj "/C=BR/O=Teste/CN=$cn_ca ${ca_serial:0:8}" \
    -addext "basicConstraints=critical,CA:TRUE" \
    -addext "keyUsage=critical,keyCertSign,cRLSign" \
    -addext "subjectKeyIdentifier=hash" 2>/dev/null
  rm -f server.* client.* serial.txt ca.pfx
fi
[ -f ca.pfx ] || openssl pkcs12 -export -in ca.crt -inkey ca.key -out ca.pfx \
  -name "AC TESTE" -passout "pass:$senha" "${pfx_legado[@]}"

# Issues NAME.crt from NAME.csr with the CA and the extensions file given.
emitir() {
  openssl x509 -req -in "$1.csr" -CA ca.crt -CAkey ca.key -set_serial "0x$(novo_serial)" \
    -days "$dias" -sha256 -extfile "$2" -out "$1.crt" 2>/dev/null
  rm -f "$1.csr" "$2"
}

if [ ! -f server.pfx ]; then
  openssl req -newkey rsa:2048 -nodes -keyout server.key -out server.csr -subj "/C=BR/O=Teste/CN=localhost" 2>/dev/null
  cat > server.ext <<EXT
basicConstraints=CA:FALSE
keyUsage=critical,digitalSignature,keyEncipherment
extendedKeyUsage=serverAuth
subjectAltName=DNS:localhost,IP:127.0.0.1,IP:::1
authorityKeyIdentifier=keyid
EXT
  emitir server server.ext
  openssl pkcs12 -export -in server.crt -inkey server.key -certfile ca.crt -out server.pfx \
    -name localhost -passout "pass:$senha" "${pfx_legado[@]}"
fi

# Mono hands the store's private key to BTLS with its numbers padded with zero bytes to the
# modulus' length (D) or half of it (the others), and BTLS refuses a shorter number so padded: the
# certificate then comes without its key. The client key is made again until every number is whole.
inteira() { [ "$(openssl rsa -in client.key -traditional -outform DER 2>/dev/null | openssl asn1parse -inform DER |
  awk -F: '/INTEGER/ { printf "%d ", length($NF) / 2 }')" = "1 256 3 256 128 128 128 128 128 " ]; }
[ ! -f client.key ] || inteira || rm -f client.*
if [ ! -f client.pfx ]; then
  until [ -f client.key ] && inteira; do openssl genrsa -out client.key 2048 2>/dev/null; done
  openssl req -new -key client.key -out client.csr \
    -subj "/C=BR/O=ICP-Brasil/OU=Certificado PJ A1/CN=$cn_cliente" 2>/dev/null
  # 2.16.76.1.3.3: the CNPJ field that ICP-Brasil puts in the subject alternative name.
  cat > client.ext <<EXT
basicConstraints=CA:FALSE
keyUsage=critical,digitalSignature,nonRepudiation,keyEncipherment
extendedKeyUsage=clientAuth,emailProtection
subjectAltName=otherName:2.16.76.1.3.3;UTF8:$cnpj
authorityKeyIdentifier=keyid
EXT
  emitir client client.ext
  # Only the certificate and its key: certmgr would put every certificate of the file into My.
  openssl pkcs12 -export -in client.crt -inkey client.key -out client.pfx \
    -name "$cn_cliente" -passout "pass:$senha" "${pfx_legado[@]}"
fi

serial=$(openssl x509 -in client.crt -noout -serial | cut -d= -f2)
echo "$serial" > serial.txt

# In the user's store STORE, removes the certificates whose subject contains SUBJECT except the
# one of CRTFILE. (certmgr -list shows serial numbers with their bytes in reverse order.)
limpa_store() {
  local store=$1 subject=$2 sn_rev sn hash
  sn_rev=$(openssl x509 -in "$3" -noout -serial | cut -d= -f2 | fold -w2 | tac | tr -d '\n')
  while read -r sn hash; do
    [ -n "$hash" ] || continue
    [ "$sn" = "$sn_rev" ] || certmgr -del -c "$store" "$hash" >/dev/null
  done < <(certmgr -list -c "$store" 2>/dev/null | awk -v sub_="$subject" '
    /Serial Number:/ { sn = $NF }
    /Subject Name:/  { s = index($0, sub_) > 0 }
    /Unique Hash:/   { if (s) print sn, $NF; s = 0 }')
}

# Mono's trust stores: cert-sync --user puts the CA into the user's BTLS store
# (~/.config/.mono/new-certs/Trust) and the legacy one (~/.config/.mono/certs/Trust). CAs made
# by earlier runs (other OUTDIRs) are removed from both first.
limpa_store Trust "CN=$cn_ca" ca.crt
btls=${XDG_CONFIG_HOME:-$HOME/.config}/.mono/new-certs/Trust
if [ -d "$btls" ]; then
  impressao=$(openssl x509 -in ca.crt -noout -fingerprint -sha256)
  for f in "$btls"/*; do
    [ -f "$f" ] || continue
    openssl x509 -in "$f" -noout -subject 2>/dev/null | grep -q "CN = $cn_ca" || continue
    [ "$(openssl x509 -in "$f" -noout -fingerprint -sha256)" = "$impressao" ] || rm -f "$f"
  done
fi
cert-sync --quiet --user ca.crt >/dev/null

# CurrentUser "My": add client.pfx unless it is there with its private key (certmgr -list -v
# says "Private Key: True"; without the key no signature and no TLS client works); drop other
# certificates with its subject. Adding it again when it is there stores the key.
sn_rev=$(fold -w2 <<< "$serial" | tac | tr -d '\n')
com_chave() { [ "$(certmgr -list -c -v My | awk -v sn="$sn_rev" '/Serial Number:/ { s = ($NF == sn) } /Private Key:/ && s { print $NF }')" = True ]; }
limpa_store My "CN=$cn_cliente" client.crt
com_chave || certmgr -add -c -p "$senha" My client.pfx >/dev/null
com_chave || { echo "certificados.sh: the client certificate $serial is in My without its private key" >&2; ls -la "${XDG_CONFIG_HOME:-$HOME/.config}/.mono/keypairs" >&2; exit 1; }

echo "CA: $out/ca.crt (ca.key, ca.pfx); server: $out/server.pfx; client: $out/client.pfx (senha $senha)"
echo "$serial"
