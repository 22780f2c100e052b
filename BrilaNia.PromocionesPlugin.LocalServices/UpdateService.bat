@echo off
rem Updates RealPromotionsService: stops it, copies the files of the first argument's folder
rem into the second argument's folder, and starts it again.
net stop RealPromotionsService
xcopy "%~1*" "%~2\" /Y /Q
net start RealPromotionsService
