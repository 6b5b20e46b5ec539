<?xml version="1.0" encoding="UTF-8"?>
<!-- A tax deduction certificate (CTu): the organisation, the taxpayer and the rest of its data. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:include href="Common.xslt"/>

  <xsl:template match="/CTu">
    <xsl:variable name="title">CHỨNG TỪ KHẤU TRỪ THUẾ</xsl:variable>
    <html>
      <xsl:call-template name="head">
        <xsl:with-param name="title" select="$title"/>
      </xsl:call-template>
      <body>
        <h2><xsl:value-of select="$title"/></h2>
        <xsl:apply-templates select="DLCTu/NDCTu/TChuc" mode="party">
          <xsl:with-param name="title">Tổ chức khấu trừ thuế</xsl:with-param>
        </xsl:apply-templates>
        <xsl:apply-templates select="DLCTu/NDCTu/NNT" mode="party">
          <xsl:with-param name="title">Người nộp thuế</xsl:with-param>
        </xsl:apply-templates>
        <table>
          <xsl:apply-templates select="DLCTu/TTChung | DLCTu/NDCTu/*[not(self::TChuc or self::NNT)]" mode="rows"/>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
