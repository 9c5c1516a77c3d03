#!/usr/bin/env bash
# Builds and runs the project here: "./run.sh test" builds everything and runs the tests,
# "./run.sh example 001" (to 004) builds and runs that part's example.
set -e
cd "$(dirname "$0")"
export MONO_IOMAP=all
export LD_LIBRARY_PATH="$PWD/stubs/bin${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"

example() {
    dotnet build -nologo -v q "examples/$1/$1.csproj" >/dev/null
    shift
    "$@"
}

case "$1 $2" in
    "test ")
        dotnet build -nologo BackEnd.slnx
        xvfb-run -a dotnet test --no-build BackEnd.slnx ;;
    "example 001")
        example MindManagerViewer.Log.Example mono examples/MindManagerViewer.Log.Example/bin/Debug/net48/MindManagerViewer.Log.Example.exe ;;
    "example 002")
        example Elnerex.UsageLog.Common.Example xvfb-run -a mono examples/Elnerex.UsageLog.Common.Example/bin/Debug/net48/Elnerex.UsageLog.Common.Example.exe stubs/bin ;;
    "example 003")
        example GlgoleLib.Example mono examples/GlgoleLib.Example/bin/Debug/net48/GlgoleLib.Example.exe ;;
    "example 004")
        example DraraVan.Connectors.Example env http_proxy=http://127.0.0.1:3128 no_proxy=localhost \
            xvfb-run -a mono examples/DraraVan.Connectors.Example/bin/Debug/net48/DraraVan.Connectors.Example.exe ;;
    *)
        echo "usage: ./run.sh test | ./run.sh example 001|002|003|004" >&2
        exit 2 ;;
esac
