<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html"/>
  <xsl:template match="/people">
    <html><body><table>
      <xsl:for-each select="person"><tr><td><xsl:value-of select="@name"/></td><td><xsl:value-of select="@age"/></td></tr></xsl:for-each>
    </table></body></html>
  </xsl:template>
</xsl:stylesheet>
