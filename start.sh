#!/bin/bash
# Builds, then starts the program: the host stand-in with the stand-in site-hosting service and local FTP and SSH
# servers beside it, reading typed commands from stdin ("help" lists them). Extra arguments go to the host (see
# README, "Start").
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Muse.slnx -nologo -v quiet >&2
server_out="$(mktemp)"
options=()
if [ -n "${IMS_TOKEN:-}" ]; then options=(--ims-token "$IMS_TOKEN:${BC_USER:-sam}"); fi
# An IMS token that the service wants verified (merged with the account's password) before it signs in.
if [ -n "${IMS_UNVERIFIED_TOKEN:-}" ]; then options+=(--unverified-ims-token "$IMS_UNVERIFIED_TOKEN:${BC_USER:-sam}"); fi
if [ -n "${BC_TOKEN_LIFETIME:-}" ]; then options+=(--token-lifetime "$BC_TOKEN_LIFETIME"); fi
mono bin/BcServer.exe --user "${BC_USER:-sam}:${BC_PASSWORD:-secret}" --site "${BC_USER:-sam}:mysite" "${options[@]}" > "$server_out" &
server=$!
# The FTP server (pyftpdlib) and SSH server (sshd, for SFTP host keys) keep their files under the run directory.
run=run; prev=
for a in "$@"; do [ "$prev" = --run ] && run=$a; prev=$a; done
ftp_out="$(mktemp)"
bash tests/ftp-servers.sh "$(realpath -m "$run")/ftp-servers" "${FTP_USER:-sam}" "${FTP_PASSWORD:-secret}" > "$ftp_out" &
ftp=$!
trap 'kill $server $ftp 2>/dev/null; rm -f "$server_out" "$ftp_out"' EXIT
for _ in $(seq 100); do grep -q listening "$server_out" && break; sleep 0.1; done
url="$(sed -n 's/^BC server listening on //p' "$server_out")"
echo "site-hosting service stand-in at $url (account ${BC_USER:-sam}/${BC_PASSWORD:-secret}, site 1001)" >&2
for _ in $(seq 100); do grep -q '^sftp' "$ftp_out" && break; sleep 0.1; done
read -r _ ftp_at ftp_root < "$ftp_out"
echo "FTP server at ftp://$ftp_at (user ${FTP_USER:-sam}/${FTP_PASSWORD:-secret}, files in $ftp_root);" \
  "SSH server at sftp://$(sed -n 's/^sftp //p' "$ftp_out") (host key only)" >&2
signin=()
if [ -n "${IMS_TOKEN:-}" ]; then signin=(--pref "IMS.token=$IMS_TOKEN" --pref "IMS.adobeID=${BC_USER:-sam}@example.test" --pref "IMS.userGUID=GUID-${BC_USER:-sam}"); fi
# The unverified token's Adobe ID is the account's name, so the upgrade dialog merges it with that account's password.
if [ -n "${IMS_UNVERIFIED_TOKEN:-}" ]; then signin=(--pref "IMS.token=$IMS_UNVERIFIED_TOKEN" --pref "IMS.adobeID=${BC_USER:-sam}" --pref "IMS.userGUID=GUID-${BC_USER:-sam}"); fi
mono bin/MuseHost.exe --pref "InternalPrefs.BC_DOMAIN=$url" "${signin[@]}" "$@"
