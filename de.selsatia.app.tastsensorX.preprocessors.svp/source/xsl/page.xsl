<?xml version="1.0" encoding="utf-8"?>
<!-- The page every stylesheet includes: an XHTML page titled with $page that shows the element it
     is handed, each element as a div of its name, each attribute as a data- attribute. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns="http://www.w3.org/1999/xhtml">
  <xsl:output method="xml" encoding="utf-8" indent="yes"/>

  <xsl:template match="/">
    <html>
      <head><title><xsl:value-of select="$page"/></title></head>
      <body class="{$page}"><xsl:apply-templates select="*"/></body>
    </html>
  </xsl:template>

  <xsl:template match="*">
    <div class="{local-name()}">
      <xsl:for-each select="@*">
        <xsl:attribute name="data-{translate(local-name(), 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz')}">
          <xsl:value-of select="."/>
        </xsl:attribute>
      </xsl:for-each>
      <xsl:apply-templates/>
    </div>
  </xsl:template>
</xsl:stylesheet>
