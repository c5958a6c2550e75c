<?xml version="1.0" encoding="utf-8"?>
<!-- <module>-members.html: the methods and events of one module. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:include href="res:common.xslt"/>
	<xsl:param name="ns"/>
	<xsl:param name="modulename"/>
	<xsl:param name="libraryname"/>
	<xsl:param name="title"/>

	<xsl:template match="/">
		<xsl:variable name="module" select="root/library[@name=$libraryname]/modules/module[@namespace=$ns and @shortname=$modulename]"/>
		<html>
			<xsl:call-template name="head">
				<xsl:with-param name="pagetitle" select="concat($title, ' - ', $modulename)"/>
			</xsl:call-template>
			<body>
				<xsl:call-template name="header">
					<xsl:with-param name="title" select="$title"/>
					<xsl:with-param name="heading" select="concat('Module ', $modulename, ' - members')"/>
				</xsl:call-template>
				<div class="content">
					<p class="links">
						<a href="index-{$libraryname}.html"><xsl:value-of select="$libraryname"/></a>
						<a href="{$module/@name}.html">Module</a>
						<a href="{$module/@name}-dialog.html">Settings</a>
						<a href="{$module/@name}-members.html">Members</a>
					</p>
					<p class="type"><xsl:value-of select="$module/@name"/></p>
					<xsl:apply-templates select="$module" mode="members"/>
				</div>
				<xsl:call-template name="footer"/>
			</body>
		</html>
	</xsl:template>
</xsl:stylesheet>
