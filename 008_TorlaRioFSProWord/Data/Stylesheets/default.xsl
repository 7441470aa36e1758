<?xml version="1.0" encoding="utf-8"?>
<!-- The built-in publishing stylesheet in its plainest form: a page with the document's title, each map's label as a
     heading and each block's label and text, linking the screen stylesheet and script copied into the resource folder. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" indent="yes"/>
  <xsl:param name="documenttitle"/>
  <xsl:param name="resourceFolder"/>
  <xsl:template match="/fsprodocument">
    <html>
      <head>
        <title><xsl:value-of select="$documenttitle"/></title>
        <link rel="stylesheet" href="{$resourceFolder}/css/screen.css"/>
        <script src="{$resourceFolder}/js/bootstrap.min.js"></script>
      </head>
      <body>
        <xsl:apply-templates select="//map"/>
      </body>
    </html>
  </xsl:template>
  <xsl:template match="map">
    <h1><xsl:value-of select="label"/></h1>
    <xsl:for-each select="block">
      <div class="block">
        <h2><xsl:value-of select="label"/></h2>
        <div><xsl:value-of select="*[not(self::label)]"/></div>
      </div>
    </xsl:for-each>
  </xsl:template>
</xsl:stylesheet>
