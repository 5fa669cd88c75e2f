<?xml version="1.0" encoding="utf-8"?>
<!-- The German keyboard layout: one button per key, row by row. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns="http://www.w3.org/1999/xhtml">
  <xsl:include href="page.xsl"/>
  <xsl:variable name="page" select="'keyboard_de'"/>

  <xsl:template match="/">
    <html>
      <head><title><xsl:value-of select="$page"/></title></head>
      <body class="{$page}">
        <xsl:call-template name="row"><xsl:with-param name="keys" select="'qwertzuiopü'"/></xsl:call-template>
        <xsl:call-template name="row"><xsl:with-param name="keys" select="'asdfghjklöä'"/></xsl:call-template>
        <xsl:call-template name="row"><xsl:with-param name="keys" select="'yxcvbnmß'"/></xsl:call-template>
      </body>
    </html>
  </xsl:template>

  <xsl:template name="row">
    <xsl:param name="keys"/>
    <div class="row"><xsl:call-template name="key"><xsl:with-param name="keys" select="$keys"/></xsl:call-template></div>
  </xsl:template>

  <xsl:template name="key">
    <xsl:param name="keys"/>
    <xsl:if test="$keys">
      <button class="key"><xsl:value-of select="substring($keys, 1, 1)"/></button>
      <xsl:call-template name="key"><xsl:with-param name="keys" select="substring($keys, 2)"/></xsl:call-template>
    </xsl:if>
  </xsl:template>
</xsl:stylesheet>
