<?xml version="1.0" encoding="utf-8"?>
<!-- toc.hhc: the table of contents of the HTML Help project, a tree of libraries, modules and data objects. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">

	<xsl:template match="/">
		<html>
			<body>
				<object type="text/site properties">
					<param name="Window Styles" value="0x800025"/>
				</object>
				<ul>
					<xsl:for-each select="root/library">
						<xsl:call-template name="item">
							<xsl:with-param name="name" select="@name"/>
							<xsl:with-param name="local" select="concat('index-', @name, '.html')"/>
						</xsl:call-template>
						<ul>
							<xsl:for-each select="modules/module">
								<xsl:call-template name="item">
									<xsl:with-param name="name" select="@shortname"/>
									<xsl:with-param name="local" select="concat(@name, '.html')"/>
								</xsl:call-template>
								<ul>
									<xsl:call-template name="item">
										<xsl:with-param name="name" select="'Settings'"/>
										<xsl:with-param name="local" select="concat(@name, '-dialog.html')"/>
									</xsl:call-template>
									<xsl:call-template name="item">
										<xsl:with-param name="name" select="'Members'"/>
										<xsl:with-param name="local" select="concat(@name, '-members.html')"/>
									</xsl:call-template>
								</ul>
							</xsl:for-each>
							<xsl:for-each select="structures/dataobject">
								<xsl:call-template name="item">
									<xsl:with-param name="name" select="@shortname"/>
									<xsl:with-param name="local" select="concat(@name, '.html')"/>
								</xsl:call-template>
								<ul>
									<xsl:call-template name="item">
										<xsl:with-param name="name" select="'Members'"/>
										<xsl:with-param name="local" select="concat(@name, '-members.html')"/>
									</xsl:call-template>
								</ul>
							</xsl:for-each>
						</ul>
					</xsl:for-each>
				</ul>
			</body>
		</html>
	</xsl:template>

	<xsl:template name="item">
		<xsl:param name="name"/>
		<xsl:param name="local"/>
		<li>
			<object type="text/sitemap">
				<param name="Name" value="{$name}"/>
				<param name="Local" value="{$local}"/>
			</object>
		</li>
	</xsl:template>
</xsl:stylesheet>
