<?xml version="1.0" encoding="utf-8"?>
<!-- index-<library>.html: the modules and data objects of one library. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:include href="res:common.xslt"/>
	<xsl:param name="libraryname"/>
	<xsl:param name="title"/>

	<xsl:template match="/">
		<xsl:variable name="lib" select="root/library[@name=$libraryname]"/>
		<html>
			<xsl:call-template name="head">
				<xsl:with-param name="pagetitle" select="concat($title, ' - ', $libraryname)"/>
			</xsl:call-template>
			<body>
				<xsl:call-template name="header">
					<xsl:with-param name="title" select="$title"/>
					<xsl:with-param name="heading" select="concat('Library ', $libraryname)"/>
				</xsl:call-template>
				<div class="content">
					<xsl:if test="count(root/library) &gt; 1">
						<p class="links"><a href="index.html">All libraries</a></p>
					</xsl:if>
					<table>
						<xsl:for-each select="$lib/libatt">
							<tr><th><xsl:value-of select="@name"/></th><td><xsl:value-of select="."/></td></tr>
						</xsl:for-each>
					</table>
					<xsl:if test="$lib/modules/module">
						<h2>Modules</h2>
						<table>
							<xsl:for-each select="$lib/modules/module">
								<tr>
									<td><a href="{@name}.html"><xsl:value-of select="@shortname"/></a></td>
									<td><xsl:value-of select="modatt[@name='Description']"/>&#160;</td>
								</tr>
							</xsl:for-each>
						</table>
					</xsl:if>
					<xsl:if test="$lib/structures/dataobject">
						<h2>Data objects</h2>
						<table>
							<xsl:for-each select="$lib/structures/dataobject">
								<tr>
									<td><a href="{@name}.html"><xsl:value-of select="@shortname"/></a></td>
									<td><xsl:value-of select="doatt"/>&#160;</td>
								</tr>
							</xsl:for-each>
						</table>
					</xsl:if>
				</div>
				<xsl:call-template name="footer"/>
			</body>
		</html>
	</xsl:template>
</xsl:stylesheet>
