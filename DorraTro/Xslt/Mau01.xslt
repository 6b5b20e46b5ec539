<?xml version="1.0" encoding="UTF-8"?>
<!-- The registration form 01/ĐKTĐ-HĐĐT (TKhai): its general data and the rest of the form. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:include href="Common.xslt"/>

  <xsl:template match="/TKhai">
    <xsl:variable name="tt" select="DLTKhai/TTChung"/>
    <html>
      <xsl:call-template name="head">
        <xsl:with-param name="title" select="$tt/Ten"/>
      </xsl:call-template>
      <body>
        <h2><xsl:value-of select="$tt/Ten"/></h2>
        <p>
          Mẫu số: <xsl:value-of select="$tt/MSo"/><br/>
          Tên người nộp thuế: <xsl:value-of select="$tt/TNNT"/><br/>
          Mã số thuế: <xsl:value-of select="$tt/MST"/><br/>
          Ngày lập: <xsl:value-of select="$tt/NLap"/>
        </p>
        <table>
          <xsl:apply-templates select="$tt/*[not(self::Ten or self::MSo or self::TNNT or self::MST or self::NLap)] | DLTKhai/NDTKhai" mode="rows"/>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
