<?xml version="1.0" encoding="utf-8"?>
<!-- Turns the viewer's rendered pivot table (wrapped in <root>) into the report document that the PDF writer
     loads: a row for each table row, a cell for each header or data cell, its text trimmed. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" omit-xml-declaration="yes" />
  <xsl:param name="ColumnHeaderWidth" />
  <xsl:param name="RowHeaderWidth" />
  <xsl:template match="/">
    <Report>
      <Table>
        <xsl:for-each select="root/table//tr">
          <Row>
            <xsl:for-each select="th | td">
              <Cell><xsl:value-of select="normalize-space(translate(., '&#160;', ' '))" /></Cell>
            </xsl:for-each>
          </Row>
        </xsl:for-each>
      </Table>
    </Report>
  </xsl:template>
</xsl:stylesheet>
