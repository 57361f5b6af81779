rem Stand-in for the uninstaller of the 布嘎 release (not in this repository).
