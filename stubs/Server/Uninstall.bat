@echo off
rem Stand-in for the OPC server's script that removes the server's Windows service.
rem The server is not part of this repository, so there is nothing to remove.
echo OPC server service: nothing to remove (stand-in).
