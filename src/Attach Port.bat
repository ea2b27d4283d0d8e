@echo off
rundll32 printui.dll,PrintUIEntry /Xs /n "PDF Cube" PortName "File:"
