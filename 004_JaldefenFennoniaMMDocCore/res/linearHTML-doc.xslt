<?xml version="1.0" encoding="utf-8"?>
<!-- linear-<name>.html for conversion into DOC and RTF: the linear page with its style written in,
     since a word processor reads only the one file. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:import href="res:linearHTML.xslt"/>

	<xsl:template name="head">
		<xsl:param name="pagetitle"/>
		<head>
			<meta http-equiv="Content-Type" content="text/html; charset=utf-8"/>
			<title><xsl:value-of select="$pagetitle"/></title>
			<style type="text/css">
				body { font-family: Arial, sans-serif; font-size: 10pt; }
				h1 { font-size: 14pt; } h2 { font-size: 12pt; }
				table { border-collapse: collapse; }
				th, td { border: 1px solid #999999; padding: 2px 4px; vertical-align: top; }
				div.tree { margin-left: 16px; }
			</style>
		</head>
	</xsl:template>

	<xsl:template name="header">
		<xsl:param name="title"/>
		<xsl:param name="heading"/>
		<h1><xsl:value-of select="$heading"/></h1>
	</xsl:template>
</xsl:stylesheet>
