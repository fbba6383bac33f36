# Builds the stand-in for the printer maker's native library, then builds every project and runs
# the tests.
all: stubs/libcmsprinter.so
	dotnet build PrinterInterface.slnx
	dotnet test PrinterInterface.slnx --no-build

stubs/libcmsprinter.so: stubs/cmsprinter.c
	cc -shared -fPIC -Wall -o $@ $<

.PHONY: all
