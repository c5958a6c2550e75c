<?xml version="1.0" encoding="utf-8"?>
<!-- project.hhp: the HTML Help project. The .chm named by outfile goes beside the folder of the pages. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:output method="text"/>
	<xsl:param name="outfile"/>

	<xsl:template match="/">
		<!-- The first line stays empty, so that a byte order mark before it can't spoil [OPTIONS]. -->
		<xsl:text>&#10;[OPTIONS]&#10;</xsl:text>
		<xsl:text>Compatibility=1.1 or later&#10;</xsl:text>
		<xsl:text>Compiled file=../</xsl:text><xsl:value-of select="$outfile"/><xsl:text>.chm&#10;</xsl:text>
		<xsl:text>Contents file=toc.hhc&#10;</xsl:text>
		<xsl:text>Index file=index.hhk&#10;</xsl:text>
		<xsl:text>Default topic=index.html&#10;</xsl:text>
		<xsl:text>Display compile progress=No&#10;</xsl:text>
		<xsl:text>Language=0x409 English (United States)&#10;</xsl:text>
		<xsl:text>Title=</xsl:text><xsl:value-of select="$outfile"/><xsl:text>&#10;</xsl:text>
		<xsl:text>&#10;[FILES]&#10;index.html&#10;</xsl:text>
		<xsl:for-each select="root/library">
			<xsl:value-of select="concat('index-', @name, '.html&#10;')"/>
			<xsl:for-each select="modules/module">
				<xsl:value-of select="concat(@name, '.html&#10;', @name, '-dialog.html&#10;', @name, '-members.html&#10;')"/>
				<xsl:if test="@icon"><xsl:value-of select="concat(@icon, '&#10;')"/></xsl:if>
			</xsl:for-each>
			<xsl:for-each select="structures/dataobject">
				<xsl:value-of select="concat(@name, '.html&#10;', @name, '-members.html&#10;')"/>
			</xsl:for-each>
		</xsl:for-each>
		<xsl:text>index.css&#10;index-print.css&#10;sum.jpg&#10;MMDoc.ico&#10;</xsl:text>
	</xsl:template>
</xsl:stylesheet>
