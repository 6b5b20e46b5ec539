<?xml version="1.0" encoding="UTF-8"?>
<!-- Same structure as the VAT invoice; the title comes from the document's THDon. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:import href="GTGT.xslt"/>
</xsl:stylesheet>
