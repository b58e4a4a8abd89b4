#!/bin/bash
# Filled in by PipCommandExecutor.ExecuteScriptCommand with lines packages[i:0]=<requirement>
# and packages[i:1]=<pip install command>, and with their number.
# Runs every command and goes on after a failure. Command output goes to stdout; stderr gets only
# the requirement of each failed command, one per line. The exit code is non-zero if any failed.
declare -A packages
{packages}
failed=0
for ((i = 0; i < {packagesCount}; i++)); do
    # The requirement is wrapped in \" for a command passed through "bash -c"; here it runs as is.
    command="${packages[$i:1]//\\\"/}"
    if ! eval "$command" 2>&1; then
        requirement="${packages[$i:0]#\"}"
        echo "${requirement%\"}" >&2
        failed=1
    fi
done
exit $failed
