<?xml version="1.0" encoding="UTF-8"?>
<!-- Same structure as Mau04: the name and number shown are the document's own. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:import href="Mau04.xslt"/>
</xsl:stylesheet>
