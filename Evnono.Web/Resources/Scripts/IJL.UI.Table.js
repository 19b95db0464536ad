/* IJL.UI.Table: a table built from a header row and rows of cells (HTML strings), or taken from HTML. */
IJL.UI.Table = function (headers, rows) {
	this.element = IJL.create("table", { className: "IJLTable", cellPadding: 2, cellSpacing: 0 });
	var head = this.element.insertRow(-1);
	for (var h = 0; h < headers.length; h++) IJL.create("th", { innerHTML: headers[h] }, head);
	for (var r = 0; r < rows.length; r++) {
		var row = this.element.insertRow(-1);
		for (var c = 0; c < rows[r].length; c++) row.insertCell(-1).innerHTML = rows[r][c];
	}
};

/* Wraps the first table of an HTML fragment, such as the server's drillthrough grid. */
IJL.UI.Table.fromHtml = function (html) {
	var holder = IJL.create("div", { innerHTML: html });
	var table = holder.getElementsByTagName("table")[0];
	if (table) table.className += " IJLTable";
	return holder;
};
