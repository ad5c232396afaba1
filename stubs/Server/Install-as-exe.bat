@echo off
rem Stand-in for the OPC server's script that installs the server as a Windows service.
rem The server is not part of this repository, so there is nothing to install.
echo OPC server service: nothing to install (stand-in).
