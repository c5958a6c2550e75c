<?xml version="1.0" encoding="utf-8"?>
<!-- linear-<name>.html: all libraries, modules and data objects on one page (also the source of the MHT). -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:include href="res:common.xslt"/>
	<xsl:param name="title"/>

	<xsl:template match="/">
		<html>
			<xsl:call-template name="head">
				<xsl:with-param name="pagetitle" select="$title"/>
			</xsl:call-template>
			<body>
				<xsl:call-template name="header">
					<xsl:with-param name="title" select="$title"/>
					<xsl:with-param name="heading" select="$title"/>
				</xsl:call-template>
				<div class="content">
					<h2>Contents</h2>
					<ul>
						<xsl:for-each select="root/library">
							<li>
								<a href="#{@name}"><xsl:value-of select="@name"/></a>
								<ul>
									<xsl:for-each select="modules/module | structures/dataobject">
										<li><a href="#{@name}"><xsl:value-of select="@shortname"/></a></li>
									</xsl:for-each>
								</ul>
							</li>
						</xsl:for-each>
					</ul>
					<xsl:apply-templates select="root/library"/>
				</div>
				<xsl:call-template name="footer"/>
			</body>
		</html>
	</xsl:template>

	<xsl:template match="library">
		<h1 id="{@name}">Library <xsl:value-of select="@name"/></h1>
		<table>
			<xsl:for-each select="libatt">
				<tr><th><xsl:value-of select="@name"/></th><td><xsl:value-of select="."/></td></tr>
			</xsl:for-each>
		</table>
		<xsl:for-each select="modules/module">
			<h1 id="{@name}">Module <xsl:value-of select="@shortname"/></h1>
			<p class="type"><xsl:value-of select="@name"/></p>
			<xsl:apply-templates select="." mode="body"/>
			<xsl:apply-templates select="." mode="dialog"/>
			<xsl:apply-templates select="." mode="members"/>
		</xsl:for-each>
		<xsl:for-each select="structures/dataobject">
			<h1 id="{@name}">Data object <xsl:value-of select="@shortname"/></h1>
			<p class="type"><xsl:value-of select="@name"/></p>
			<xsl:apply-templates select="." mode="body">
				<xsl:with-param name="links" select="false()"/>
			</xsl:apply-templates>
			<xsl:apply-templates select="." mode="members"/>
		</xsl:for-each>
	</xsl:template>
</xsl:stylesheet>
