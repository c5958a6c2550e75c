<?xml version="1.0" encoding="utf-8"?>
<!-- index.html when more than one library is documented: the list of the libraries. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:include href="res:common.xslt"/>

	<xsl:template match="/">
		<html>
			<xsl:call-template name="head">
				<xsl:with-param name="pagetitle" select="'Libraries'"/>
			</xsl:call-template>
			<body>
				<xsl:call-template name="header">
					<xsl:with-param name="heading" select="'Libraries'"/>
				</xsl:call-template>
				<div class="content">
					<table>
						<tr><th>Library</th><th>Modules</th><th>Data objects</th><th>Description</th></tr>
						<xsl:for-each select="root/library">
							<tr>
								<td><a href="index-{@name}.html"><xsl:value-of select="@name"/></a></td>
								<td><xsl:value-of select="count(modules/module)"/></td>
								<td><xsl:value-of select="count(structures/dataobject)"/></td>
								<td><xsl:value-of select="libatt[@name='Description']"/>&#160;</td>
							</tr>
						</xsl:for-each>
					</table>
				</div>
				<xsl:call-template name="footer"/>
			</body>
		</html>
	</xsl:template>
</xsl:stylesheet>
