rem Stand-in for the offline AI installer of the 布嘎 release (not in this repository).
