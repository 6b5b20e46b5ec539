<?xml version="1.0" encoding="UTF-8"?>
<!-- A notice (TBao), either form: its own name and number, its fields and its list of invoices. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:include href="Common.xslt"/>

  <xsl:template match="/TBao">
    <xsl:variable name="tb" select="DLTBao"/>
    <html>
      <xsl:call-template name="head">
        <xsl:with-param name="title" select="$tb/Ten"/>
      </xsl:call-template>
      <body>
        <h2><xsl:value-of select="$tb/Ten"/></h2>
        <p>Mẫu số: <xsl:value-of select="$tb/MSo"/></p>
        <table>
          <xsl:apply-templates select="$tb/*[not(self::Ten or self::MSo or self::DSHDon)]" mode="rows"/>
        </table>
        <h3>Danh sách hóa đơn</h3>
        <table>
          <tr><th>STT</th><th>Mẫu số</th><th>Ký hiệu</th><th>Số hóa đơn</th><th>Ngày</th><th>Lý do</th></tr>
          <xsl:for-each select="$tb/DSHDon/HDon">
            <tr>
              <td><xsl:value-of select="STT"/></td>
              <td><xsl:value-of select="KHMSHDon"/></td>
              <td><xsl:value-of select="KHHDon"/></td>
              <td><xsl:value-of select="SHDon"/></td>
              <td><xsl:value-of select="Ngay"/></td>
              <td><xsl:value-of select="LDo"/></td>
            </tr>
          </xsl:for-each>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
