/* Stand-in for Windows' User32.dll: only GetDoubleClickTime, which LayerGridTextColumn calls to time
   the slow second click that starts a rename. Answers the X11 default double-click interval. */
int GetDoubleClickTime(void)
{
	return 400;
}
