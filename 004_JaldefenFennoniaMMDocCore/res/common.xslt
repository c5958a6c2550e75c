<?xml version="1.0" encoding="utf-8"?>
<!-- Parts shared by the page stylesheets (included as res:common.xslt): the head, the header and
     footer of a page, the text of doc comments and the signature of a member. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">

	<!-- Prefixed to the links of the files MMDoc writes beside the page (styles, art, module icons), "file:" for MHT.
	     Images of the comments already carry it then. -->
	<xsl:param name="prefix" select="''"/>

	<xsl:template name="head">
		<xsl:param name="pagetitle"/>
		<head>
			<meta http-equiv="Content-Type" content="text/html; charset=utf-8"/>
			<title><xsl:value-of select="$pagetitle"/></title>
			<link rel="stylesheet" type="text/css" media="screen" href="{$prefix}index.css"/>
			<link rel="stylesheet" type="text/css" media="print" href="{$prefix}index-print.css"/>
			<link rel="icon" href="{$prefix}MMDoc.ico"/>
		</head>
	</xsl:template>

	<xsl:template name="header">
		<xsl:param name="title"/>
		<xsl:param name="heading"/>
		<div class="header">
			<div class="title"><xsl:value-of select="$title"/></div>
			<h1><img class="sum" src="{$prefix}sum.jpg" alt=""/>&#160;<xsl:value-of select="$heading"/></h1>
		</div>
	</xsl:template>

	<xsl:template name="footer">
		<div class="footer">Generated <xsl:value-of select="/root/@date"/>&#160;<xsl:value-of select="/root/@time"/> by MMDoc.</div>
	</xsl:template>

	<!-- Text of doc comments. -->
	<xsl:template match="summary|remarks|value|returns|example" mode="doc">
		<div class="{name()}"><xsl:apply-templates mode="doc"/></div>
	</xsl:template>
	<xsl:template match="para" mode="doc">
		<p><xsl:apply-templates mode="doc"/></p>
	</xsl:template>
	<xsl:template match="c" mode="doc">
		<code><xsl:apply-templates mode="doc"/></code>
	</xsl:template>
	<xsl:template match="code" mode="doc">
		<pre><xsl:apply-templates mode="doc"/></pre>
	</xsl:template>
	<xsl:template match="see|seealso" mode="doc">
		<code>
			<xsl:choose>
				<xsl:when test="@cref"><xsl:value-of select="substring-after(@cref, ':')"/></xsl:when>
				<xsl:when test="@langword"><xsl:value-of select="@langword"/></xsl:when>
			</xsl:choose>
			<xsl:apply-templates mode="doc"/>
		</code>
	</xsl:template>
	<xsl:template match="paramref|typeparamref" mode="doc">
		<i><xsl:value-of select="@name"/></i>
	</xsl:template>
	<xsl:template match="list" mode="doc">
		<ul><xsl:for-each select="item"><li><xsl:apply-templates mode="doc"/></li></xsl:for-each></ul>
	</xsl:template>
	<xsl:template match="term" mode="doc">
		<b><xsl:apply-templates mode="doc"/></b>&#160;
	</xsl:template>
	<xsl:template match="img" mode="doc">
		<img src="{@src}" alt="{@alt}"/>
	</xsl:template>
	<xsl:template match="*" mode="doc">
		<xsl:apply-templates mode="doc"/>
	</xsl:template>

	<!-- Signature of a method, constructor, property, field or event member. -->
	<xsl:template match="member" mode="signature">
		<code>
			<xsl:if test="@static">static </xsl:if>
			<xsl:if test="@abstract">abstract </xsl:if>
			<xsl:if test="@virtual and not(@abstract) and not(@final)">virtual </xsl:if>
			<xsl:value-of select="@returns"/><xsl:value-of select="@type"/>
			<xsl:text> </xsl:text>
			<b><xsl:value-of select="@shortname"/></b>
			<xsl:if test="parameters">
				<xsl:text>(</xsl:text>
				<xsl:for-each select="parameters/parameter">
					<xsl:if test="position() &gt; 1">, </xsl:if>
					<xsl:if test="@modifier"><xsl:value-of select="@modifier"/><xsl:text> </xsl:text></xsl:if>
					<xsl:if test="@params">params </xsl:if>
					<xsl:value-of select="@type"/><xsl:text> </xsl:text><i><xsl:value-of select="@name"/></i>
					<xsl:if test="@optional"> = <xsl:value-of select="@defaultValue"/></xsl:if>
				</xsl:for-each>
				<xsl:text>)</xsl:text>
			</xsl:if>
			<xsl:if test="@get or @set">
				<xsl:text> {</xsl:text>
				<xsl:if test="@get"> get;</xsl:if>
				<xsl:if test="@set"> set;</xsl:if>
				<xsl:text> }</xsl:text>
			</xsl:if>
		</code>
	</xsl:template>

	<!-- A table of members with their signatures and comments, under a heading; nothing when empty. -->
	<xsl:template name="members">
		<xsl:param name="members"/>
		<xsl:param name="heading"/>
		<xsl:if test="$members">
			<h2><xsl:value-of select="$heading"/></h2>
			<table>
				<xsl:for-each select="$members">
					<tr>
						<td><xsl:apply-templates select="." mode="signature"/></td>
						<td>
							<xsl:apply-templates select="summary|remarks|value" mode="doc"/>
							<xsl:if test="param">
								<dl>
									<xsl:for-each select="param">
										<dt><i><xsl:value-of select="@name"/></i></dt>
										<dd><xsl:apply-templates mode="doc"/></dd>
									</xsl:for-each>
								</dl>
							</xsl:if>
							<xsl:if test="returns">
								<div>Returns: <xsl:apply-templates select="returns/node()" mode="doc"/></div>
							</xsl:if>
							<xsl:text>&#160;</xsl:text>
						</td>
					</tr>
				</xsl:for-each>
			</table>
		</xsl:if>
	</xsl:template>

	<!-- The sections of a module: attributes, comment and ports. -->
	<xsl:template match="module" mode="body">
		<xsl:if test="@icon"><p><img src="{$prefix}{@icon}" alt="{@shortname}"/></p></xsl:if>
		<table>
			<xsl:for-each select="modatt[normalize-space(.) != '']">
				<tr><th><xsl:value-of select="@name"/></th><td><xsl:value-of select="."/></td></tr>
			</xsl:for-each>
		</table>
		<xsl:apply-templates select="summary" mode="doc"/>
		<xsl:if test="ports/port">
			<h2>Ports</h2>
			<table>
				<tr><th>Port</th><th>Direction</th><th>Description</th></tr>
				<xsl:for-each select="ports/port">
					<tr>
						<td><xsl:value-of select="@name"/></td>
						<td><xsl:value-of select="@type"/></td>
						<td><xsl:value-of select="."/>&#160;</td>
					</tr>
				</xsl:for-each>
			</table>
		</xsl:if>
	</xsl:template>

	<!-- The properties a module shows in its settings dialog. -->
	<xsl:template match="module" mode="dialog">
		<xsl:if test="guiproperties/property">
			<h2>Settings</h2>
			<table>
				<tr><th>Property</th><th>Description</th></tr>
				<xsl:for-each select="guiproperties/property">
					<tr><td><xsl:value-of select="@name"/></td><td><xsl:value-of select="."/></td></tr>
				</xsl:for-each>
			</table>
		</xsl:if>
	</xsl:template>

	<!-- The members of a module: its InvokeSetup methods and its events. -->
	<xsl:template match="module" mode="members">
		<xsl:if test="methods/member">
			<h2>Methods</h2>
			<table>
				<xsl:for-each select="methods/member">
					<tr>
						<td><code><xsl:value-of select="@name"/></code></td>
						<td><xsl:apply-templates select="summary|remarks" mode="doc"/>&#160;</td>
					</tr>
				</xsl:for-each>
			</table>
		</xsl:if>
		<xsl:call-template name="members">
			<xsl:with-param name="members" select="events[@right='Public']/member"/>
			<xsl:with-param name="heading" select="'Public events'"/>
		</xsl:call-template>
		<xsl:call-template name="members">
			<xsl:with-param name="members" select="events[@right='Non-public']/member"/>
			<xsl:with-param name="heading" select="'Non-public events'"/>
		</xsl:call-template>
	</xsl:template>

	<!-- The sections of a data object: attribute, hierarchy, interfaces and comment. -->
	<xsl:template match="dataobject" mode="body">
		<xsl:param name="links" select="true()"/>
		<p><xsl:value-of select="doatt"/></p>
		<h2>Hierarchy</h2>
		<xsl:choose>
			<xsl:when test="$links"><xsl:copy-of select="hiearchy/div"/></xsl:when>
			<xsl:otherwise>
				<xsl:for-each select="hiearchy//div">
					<div class="tree"><xsl:value-of select="text()|*[not(self::div)]"/></div>
				</xsl:for-each>
			</xsl:otherwise>
		</xsl:choose>
		<xsl:if test="interfaces/member">
			<h2>Interfaces</h2>
			<ul>
				<xsl:for-each select="interfaces/member">
					<li>
						<xsl:choose>
							<xsl:when test="@link and $links"><a href="{@name}.html"><xsl:value-of select="@name"/></a></xsl:when>
							<xsl:otherwise><xsl:value-of select="@name"/></xsl:otherwise>
						</xsl:choose>
					</li>
				</xsl:for-each>
			</ul>
		</xsl:if>
		<xsl:apply-templates select="summary|remarks" mode="doc"/>
	</xsl:template>

	<!-- The members of a data object. -->
	<xsl:template match="dataobject" mode="members">
		<xsl:call-template name="members">
			<xsl:with-param name="members" select="constructors/member"/>
			<xsl:with-param name="heading" select="'Constructors'"/>
		</xsl:call-template>
		<xsl:call-template name="members">
			<xsl:with-param name="members" select="methods[@right='Public']/member"/>
			<xsl:with-param name="heading" select="'Public methods'"/>
		</xsl:call-template>
		<xsl:call-template name="members">
			<xsl:with-param name="members" select="methods[@right='Protected']/member"/>
			<xsl:with-param name="heading" select="'Protected methods'"/>
		</xsl:call-template>
		<xsl:call-template name="members">
			<xsl:with-param name="members" select="properties[@right='Public']/member"/>
			<xsl:with-param name="heading" select="'Public properties'"/>
		</xsl:call-template>
		<xsl:call-template name="members">
			<xsl:with-param name="members" select="properties[@right='Protected']/member"/>
			<xsl:with-param name="heading" select="'Protected properties'"/>
		</xsl:call-template>
		<xsl:call-template name="members">
			<xsl:with-param name="members" select="fields[@right='Public']/member"/>
			<xsl:with-param name="heading" select="'Public fields'"/>
		</xsl:call-template>
		<xsl:call-template name="members">
			<xsl:with-param name="members" select="fields[@right='Protected']/member"/>
			<xsl:with-param name="heading" select="'Protected fields'"/>
		</xsl:call-template>
		<xsl:call-template name="members">
			<xsl:with-param name="members" select="events[@right='Public']/member"/>
			<xsl:with-param name="heading" select="'Public events'"/>
		</xsl:call-template>
		<xsl:call-template name="members">
			<xsl:with-param name="members" select="events[@right='Non-public']/member"/>
			<xsl:with-param name="heading" select="'Non-public events'"/>
		</xsl:call-template>
	</xsl:template>

</xsl:stylesheet>
