<?xml version="1.0" encoding="utf-8"?>
<!-- Turns an XML/A MDDataSet into the viewer's pivot table: Axis0 tuples head the columns, Axis1 tuples head the
     rows, Axis2 (the measures, when both axes hold hierarchies) gives each measure its own column group. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:x="urn:schemas-microsoft-com:xml-analysis:mddataset" xmlns:ext="urn:xpathfunctions"
    exclude-result-prefixes="x ext">
  <xsl:output method="xml" omit-xml-declaration="yes" />
  <xsl:param name="ControlUniqueId" />
  <xsl:param name="ColumnHeaderWidth" />
  <xsl:param name="RowHeaderWidth" />
  <xsl:param name="IncludeCellDetail" />
  <xsl:param name="IsSubQuery" select="false()" />
  <xsl:param name="FullCells" select="false()" />

  <xsl:key name="cell" match="x:Cell" use="@CellOrdinal" />
  <xsl:variable name="axis0" select="/x:root/x:Axes/x:Axis[@name='Axis0']/x:Tuples/x:Tuple" />
  <xsl:variable name="axis1" select="/x:root/x:Axes/x:Axis[@name='Axis1']/x:Tuples/x:Tuple" />
  <xsl:variable name="axis2" select="/x:root/x:Axes/x:Axis[@name='Axis2']/x:Tuples/x:Tuple" />
  <xsl:variable name="hasRows" select="boolean(/x:root/x:Axes/x:Axis[@name='Axis1'])" />
  <xsl:variable name="n0" select="count($axis0)" />
  <xsl:variable name="n1" select="count($axis1)" />
  <xsl:variable name="rowHeaders" select="count($axis1[1]/x:Member) + number(not($hasRows))" />
  <!-- One node for each column group: the Axis2 tuples, or the table itself when there is no Axis2. -->
  <xsl:variable name="pages" select="$axis2 | /x:root[not($axis2)]" />

  <xsl:template match="/">
    <xsl:choose>
      <xsl:when test="$IsSubQuery">
        <xsl:call-template name="row" />
      </xsl:when>
      <xsl:otherwise>
        <table id="{$ControlUniqueId}_DataTable" class="OVTable" border="0" cellpadding="0" cellspacing="0">
          <xsl:if test="$axis2">
            <tr>
              <th class="OVTableColHeadCell" colspan="{$rowHeaders}">&#160;</th>
              <xsl:for-each select="$axis2">
                <th class="OVTableColHeadCell" colspan="{$n0}"><xsl:value-of select="x:Member[1]/x:Caption" /></th>
              </xsl:for-each>
            </tr>
          </xsl:if>
          <xsl:for-each select="$axis0[1]/x:Member">
            <xsl:variable name="k" select="position()" />
            <tr>
              <th class="OVTableColHeadCell" colspan="{$rowHeaders}">
                <xsl:if test="$k = last()">
                  <xsl:for-each select="/x:root/x:OlapInfo/x:AxesInfo/x:AxisInfo[@name='Axis1']/x:HierarchyInfo/x:Caption">
                    <xsl:if test="position() &gt; 1"> / </xsl:if>
                    <xsl:value-of select="ext:GetHierarchyCaption(string(@name))" />
                  </xsl:for-each>
                </xsl:if>
                <xsl:text>&#160;</xsl:text>
              </th>
              <xsl:for-each select="$pages">
                <xsl:for-each select="$axis0">
                  <th class="OVTableColHeadCell" style="width:{$ColumnHeaderWidth}">
                    <xsl:apply-templates select="x:Member[$k]" />
                  </th>
                </xsl:for-each>
              </xsl:for-each>
            </tr>
          </xsl:for-each>
          <xsl:call-template name="row" />
        </table>
      </xsl:otherwise>
    </xsl:choose>
  </xsl:template>

  <!-- A member's caption, after a drill-down image when it has children; the long form (the exports) has none. -->
  <xsl:template match="x:Member">
    <xsl:if test="x:CHILDREN_CARDINALITY &gt; 0 and not($FullCells)">
      <xsl:value-of disable-output-escaping="yes" select="ext:GetDrillDownImage(string(x:UName), string(x:DIMENSION_UNIQUE_NAME), string(@Hierarchy), string(x:LName))" />
    </xsl:if>
    <xsl:value-of select="x:Caption" />
  </xsl:template>

  <!-- Rows from the i-th Axis1 tuple on, until the rows end or the render monitor says to stop. -->
  <xsl:template name="row">
    <xsl:param name="i" select="1" />
    <xsl:if test="$i &lt;= $n1 or ($i = 1 and not($hasRows))">
      <xsl:choose>
        <xsl:when test="ext:IsRenderingExpired($i)">
          <tr><td class="ErrorMsg" colspan="{$rowHeaders + $n0 * count($pages)}"><xsl:value-of select="ext:GetRenderTimeoutMessage()" /></td></tr>
        </xsl:when>
        <xsl:otherwise>
          <xsl:variable name="rowTuple" select="$axis1[$i]" />
          <tr>
            <xsl:for-each select="$rowTuple/x:Member">
              <td class="OVTableRowHeadCell" style="width:{$RowHeaderWidth}" nowrap="nowrap"><xsl:apply-templates select="." /></td>
            </xsl:for-each>
            <xsl:if test="not($hasRows)"><td class="OVTableRowHeadCell">&#160;</td></xsl:if>
            <xsl:for-each select="$pages">
              <xsl:variable name="p" select="position() - 1" />
              <xsl:variable name="pageTuple" select="self::x:Tuple" />
              <xsl:for-each select="$axis0">
                <xsl:call-template name="cell">
                  <xsl:with-param name="ordinal" select="position() - 1 + ($i - 1) * $n0 + $p * $n0 * $n1" />
                  <xsl:with-param name="columnTuple" select="." />
                  <xsl:with-param name="rowTuple" select="$rowTuple" />
                  <xsl:with-param name="pageTuple" select="$pageTuple" />
                </xsl:call-template>
              </xsl:for-each>
            </xsl:for-each>
          </tr>
          <xsl:call-template name="row">
            <xsl:with-param name="i" select="$i + 1" />
          </xsl:call-template>
        </xsl:otherwise>
      </xsl:choose>
    </xsl:if>
  </xsl:template>

  <xsl:template name="cell">
    <xsl:param name="ordinal" />
    <xsl:param name="columnTuple" />
    <xsl:param name="rowTuple" />
    <xsl:param name="pageTuple" />
    <xsl:variable name="cell" select="key('cell', $ordinal)" />
    <xsl:variable name="tuple" select="$columnTuple/x:Member | $rowTuple/x:Member | $pageTuple/x:Member" />
    <td class="OVTableCell">
      <xsl:if test="$IncludeCellDetail = 'True'">
        <xsl:attribute name="cellordinal"><xsl:value-of select="$ordinal" /></xsl:attribute>
        <xsl:attribute name="tuple">
          <xsl:for-each select="$tuple">
            <xsl:if test="position() &gt; 1">|</xsl:if>
            <xsl:value-of select="concat(@Hierarchy, '=', x:UName)" />
          </xsl:for-each>
        </xsl:attribute>
      </xsl:if>
      <xsl:choose>
        <xsl:when test="not($cell)"><xsl:text disable-output-escaping="yes">&amp;nbsp;</xsl:text></xsl:when>
        <xsl:when test="$FullCells">
          <xsl:value-of disable-output-escaping="yes" select="ext:RenderCell(number($ordinal), string($cell/x:Value), string($cell/x:FmtValue), $columnTuple/x:Member/x:UName, $rowTuple/x:Member/x:UName, string($tuple[@Hierarchy='[Measures]']/x:UName))" />
        </xsl:when>
        <xsl:otherwise>
          <xsl:value-of disable-output-escaping="yes" select="ext:RenderCell(string($cell/x:Value), string($cell/x:FmtValue))" />
        </xsl:otherwise>
      </xsl:choose>
    </td>
  </xsl:template>
</xsl:stylesheet>
