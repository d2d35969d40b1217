#!/usr/bin/env bash
# Builds the native stand-ins into bin/: libNCore.so from core.cpp (the core library's stand-in) and
# libNSurveillance.so from every other .cpp here (the engine's stand-in). Run by the MSBuild target of
# stubs/Neurotec/Neurotec.csproj.
set -e
cd "$(dirname "$0")"
mkdir -p bin
flags="-std=c++17 -O1 -g0 -fPIC -shared -Wall"
g++ $flags -Wl,-soname,libNCore.so -o bin/libNCore.so core.cpp -lpthread
g++ $flags -Wl,-soname,libNSurveillance.so -Wl,-rpath,'$ORIGIN' -o bin/libNSurveillance.so \
	$(ls *.cpp | grep -v '^core\.cpp$') -Lbin -lNCore -ljpeg -lpthread
