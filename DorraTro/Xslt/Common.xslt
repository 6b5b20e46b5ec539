<?xml version="1.0" encoding="UTF-8"?>
<!-- Templates that the document stylesheets include: a party block and name/value rows. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="UTF-8" indent="yes"/>

  <xsl:template name="head">
    <xsl:param name="title"/>
    <head>
      <title><xsl:value-of select="$title"/></title>
      <style>body{font-family:Arial,sans-serif;margin:24px} table{border-collapse:collapse;width:100%} th,td{border:1px solid #999;padding:4px;text-align:left}</style>
    </head>
  </xsl:template>

  <xsl:template match="*" mode="party">
    <xsl:param name="title"/>
    <h3><xsl:value-of select="$title"/></h3>
    <p>
      Tên: <xsl:value-of select="Ten"/><br/>
      Mã số thuế: <xsl:value-of select="MST"/><br/>
      Địa chỉ: <xsl:value-of select="DChi"/>
    </p>
  </xsl:template>

  <xsl:template match="*" mode="rows">
    <xsl:choose>
      <xsl:when test="*">
        <tr><th colspan="2"><xsl:value-of select="local-name()"/></th></tr>
        <xsl:apply-templates select="*" mode="rows"/>
      </xsl:when>
      <xsl:otherwise>
        <tr><td><xsl:value-of select="local-name()"/></td><td><xsl:value-of select="."/></td></tr>
      </xsl:otherwise>
    </xsl:choose>
  </xsl:template>
</xsl:stylesheet>
