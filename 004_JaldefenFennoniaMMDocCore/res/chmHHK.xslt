<?xml version="1.0" encoding="utf-8"?>
<!-- index.hhk: the keyword index of the HTML Help project, every library, module and data object by name. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">

	<xsl:template match="/">
		<html>
			<body>
				<ul>
					<xsl:for-each select="root/library | root/library/modules/module | root/library/structures/dataobject">
						<xsl:sort select="concat(@shortname, self::library/@name)"/>
						<li>
							<object type="text/sitemap">
								<xsl:choose>
									<xsl:when test="self::library">
										<param name="Name" value="{@name}"/>
										<param name="Local" value="index-{@name}.html"/>
									</xsl:when>
									<xsl:otherwise>
										<param name="Name" value="{@shortname}"/>
										<param name="Local" value="{@name}.html"/>
									</xsl:otherwise>
								</xsl:choose>
							</object>
						</li>
					</xsl:for-each>
				</ul>
			</body>
		</html>
	</xsl:template>
</xsl:stylesheet>
