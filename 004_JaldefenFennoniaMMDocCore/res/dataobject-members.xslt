<?xml version="1.0" encoding="utf-8"?>
<!-- <data object>-members.html: the members of one data object. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:include href="res:common.xslt"/>
	<xsl:param name="ns"/>
	<xsl:param name="dataobjectname"/>
	<xsl:param name="libraryname"/>
	<xsl:param name="librarynodename"/>
	<xsl:param name="title"/>

	<xsl:template match="/">
		<xsl:variable name="do" select="root/library[@name=$librarynodename]/structures/dataobject[@namespace=$ns and @shortname=$dataobjectname]"/>
		<html>
			<xsl:call-template name="head">
				<xsl:with-param name="pagetitle" select="concat($title, ' - ', $dataobjectname)"/>
			</xsl:call-template>
			<body>
				<xsl:call-template name="header">
					<xsl:with-param name="title" select="$title"/>
					<xsl:with-param name="heading" select="concat('Data object ', $dataobjectname, ' - members')"/>
				</xsl:call-template>
				<div class="content">
					<p class="links">
						<a href="index-{$libraryname}.html"><xsl:value-of select="$libraryname"/></a>
						<a href="{$do/@name}.html">Data object</a>
						<a href="{$do/@name}-members.html">Members</a>
					</p>
					<p class="type"><xsl:value-of select="$do/@name"/></p>
					<xsl:apply-templates select="$do" mode="members"/>
				</div>
				<xsl:call-template name="footer"/>
			</body>
		</html>
	</xsl:template>
</xsl:stylesheet>
