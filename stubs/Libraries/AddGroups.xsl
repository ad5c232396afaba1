<?xml version="1.0" encoding="utf-8"?>
<!-- Stand-in for the OPC server SDK's AddGroups stylesheet: a plain copy of the driver description. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:template match="@*|node()">
    <xsl:copy>
      <xsl:apply-templates select="@*|node()"/>
    </xsl:copy>
  </xsl:template>
</xsl:stylesheet>
