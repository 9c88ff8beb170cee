@rem Stand-in for the updater: records what it was given (the program, the prepared folder, restart,
@rem the restart arguments in base64) in updater-arguments.txt beside itself.
@echo %*>> "%~dp0updater-arguments.txt"
