/* IJL.UI.DebugWindow: shows the error details that a callback answered with. */
IJL.UI.DebugWindow = {
	show: function (details) {
		if (!this.window) this.window = new IJL.UI.Window("BI Viewer error", 600);
		this.window.setContent("<div class=\"ErrorMsg\">An error has occurred in BI Viewer.</div><div class=\"ErrorDetails\">" + details + "</div>");
		this.window.show();
	}
};
