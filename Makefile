# Builds the native stand-ins, then the library and its tests (see README.md).
NATIVE = stubs/native
RUN = MONO_IOMAP=all PATH="$(CURDIR)/stubs/cmd:$(CURDIR)/$(NATIVE):$$PATH" LD_LIBRARY_PATH="$(CURDIR)/$(NATIVE)" LD_PRELOAD="$(CURDIR)/$(NATIVE)/libptymodem.so" xvfb-run -a

test: native
	$(RUN) dotnet test tests

example: native
	dotnet build examples && $(RUN) mono examples/bin/Debug/net48/Example.exe

native: $(NATIVE)/libhostapi_vmi.so $(NATIVE)/libwinhid.so $(NATIVE)/LAM2Serve.exe $(NATIVE)/libptymodem.so

$(NATIVE)/libhostapi_vmi.so: stubs/hostapi_vmi/hostapi_vmi.c
	mkdir -p $(NATIVE) && gcc -shared -fPIC -O2 -o $@ $<

$(NATIVE)/libwinhid.so: stubs/winhid/winhid.c
	mkdir -p $(NATIVE) && gcc -shared -fPIC -O2 -o $@ $<

$(NATIVE)/LAM2Serve.exe: stubs/LAM2Serve/lam2serve.c
	mkdir -p $(NATIVE) && gcc -O2 -o $@ $<

$(NATIVE)/libptymodem.so: stubs/ptymodem/ptymodem.c
	mkdir -p $(NATIVE) && gcc -shared -fPIC -O2 -o $@ $< -ldl

.PHONY: test example native
