/* Plain stand-in for Windows' user32.dll, built as libuser32.so off Windows so that Mono finds it
   for WordHandler's DllImport("user32.dll"). No window here has a Windows class name. */

int GetClassName(void *hWnd, void *lpClassName, int nMaxCount)
{
    return 0;
}

int SetForegroundWindow(void *hWnd)
{
    return 0;
}
