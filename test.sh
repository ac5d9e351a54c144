#!/usr/bin/env bash
# Starts the Pwned Passwords stand-in (stubs/), runs the tests against it, and stops it.
set -u
cd "$(dirname "$0")"

port=${PWNED_PORT:-8099}
python3 stubs/pwned_passwords.py "$port" &
stub=$!
trap 'kill $stub' EXIT
export PWNED_PASSWORDS_URL="http://127.0.0.1:$port/range/"

for _ in $(seq 50); do
    (echo >"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break
    sleep 0.1
done

dotnet test Security.sln "$@"
