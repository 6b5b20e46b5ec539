<?xml version="1.0" encoding="UTF-8"?>
<!-- Minutes (BBan) of cancelling, adjusting or replacing an invoice. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:include href="Common.xslt"/>

  <xsl:template match="/BBan">
    <xsl:variable name="tt" select="DLBBan/TTChung"/>
    <xsl:variable name="title">
      <xsl:choose>
        <xsl:when test="$tt/LoaiBBan = 'Huy'">BIÊN BẢN HỦY HOÁ ĐƠN</xsl:when>
        <xsl:when test="$tt/LoaiBBan = 'DieuChinh'">BIÊN BẢN ĐIỀU CHỈNH HÓA ĐƠN ĐIỆN TỬ</xsl:when>
        <xsl:when test="$tt/LoaiBBan = 'ThayThe'">BIÊN BẢN THAY THẾ HÓA ĐƠN ĐIỆN TỬ</xsl:when>
        <xsl:otherwise>BIÊN BẢN</xsl:otherwise>
      </xsl:choose>
    </xsl:variable>
    <html>
      <xsl:call-template name="head">
        <xsl:with-param name="title" select="$title"/>
      </xsl:call-template>
      <body>
        <h2><xsl:value-of select="$title"/></h2>
        <p>
          Hóa đơn: mẫu số <xsl:value-of select="$tt/TTHDon/KHMSHDon"/>,
          ký hiệu <xsl:value-of select="$tt/TTHDon/KHHDon"/>,
          số <xsl:value-of select="$tt/TTHDon/SHDon"/>
        </p>
        <xsl:apply-templates select="DLBBan/NBan" mode="party">
          <xsl:with-param name="title">Bên bán</xsl:with-param>
        </xsl:apply-templates>
        <xsl:apply-templates select="DLBBan/NMua" mode="party">
          <xsl:with-param name="title">Bên mua</xsl:with-param>
        </xsl:apply-templates>
        <table>
          <xsl:apply-templates select="DLBBan/*[not(self::TTChung or self::NBan or self::NMua)]" mode="rows"/>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
