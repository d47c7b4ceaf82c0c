#!/bin/bash
# Local servers for the FTP jobs (start.sh and the tests): Debian's pyftpdlib and OpenSSH's sshd on 127.0.0.1,
# each on a free port (or FTP_PORT, SSH_PORT).   Usage: ftp-servers.sh DIR USER PASSWORD
# The FTP server shares DIR/root to USER with PASSWORD (write access); sshd's host key is DIR/ssh_host_ed25519_key.
# Prints "ftp 127.0.0.1:PORT ROOT" and "sftp 127.0.0.1:PORT" once both listen, and runs until stopped.
set -eu
dir=$1 user=$2 password=$3
mkdir -p "$dir/root"
/usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p "${FTP_PORT:-0}" -w -d "$dir/root" -u "$user" -P "$password" > "$dir/ftp.log" 2>&1 &
ftp=$!
trap 'kill $ftp ${ssh:-} 2>/dev/null' EXIT
trap 'exit 0' TERM INT
[ -f "$dir/ssh_host_ed25519_key" ] || ssh-keygen -q -t ed25519 -N '' -f "$dir/ssh_host_ed25519_key"
port=${SSH_PORT:-}
[ -n "$port" ] || port=$(/usr/bin/python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
mkdir -p /run/sshd 2>/dev/null || true
/usr/sbin/sshd -D -e -f /dev/null -o ListenAddress=127.0.0.1 -o Port="$port" -o HostKey="$dir/ssh_host_ed25519_key" \
  -o PidFile=none -o UsePAM=no -o PasswordAuthentication=no -o KbdInteractiveAuthentication=no > "$dir/sshd.log" 2>&1 &
ssh=$!
for _ in $(seq 100); do
  grep -q "starting FTP server" "$dir/ftp.log" && grep -q "Server listening" "$dir/sshd.log" && break
  sleep 0.1
done
echo "ftp 127.0.0.1:$(sed -n 's/.*starting FTP server on 127\.0\.0\.1:\([0-9]*\).*/\1/p' "$dir/ftp.log") $dir/root"
echo "sftp 127.0.0.1:$port"
wait
