<?xml version="1.0" encoding="UTF-8"?>
<os:FeatureCollection xmlns:os="http://namespaces.os.uk/product/1.0" xmlns:highway="http://namespaces.os.uk/mastermap/highwayNetwork/2.0" xmlns:ram="http://namespaces.os.uk/mastermap/routingAndAssetManagement/2.1" xmlns:net="http://inspire.ec.europa.eu/schemas/net/4.0" xmlns:gml="http://www.opengis.net/gml/3.2" xmlns:xlink="http://www.w3.org/1999/xlink" gml:id="OS_HIGHWAYS">
  <os:featureMember>
    <highway:ConnectingLink gml:id="osgbC1">
      <net:beginLifespanVersion>2024-01-01T00:00:00.000</net:beginLifespanVersion>
      <highway:fictitious>true</highway:fictitious>
      <highway:geometry>
        <gml:LineString gml:id="LS_C1" srsName="urn:ogc:def:crs:EPSG::27700">
          <gml:posList srsDimension="3" count="2">300 150 10 350 150 10</gml:posList>
        </gml:LineString>
      </highway:geometry>
      <highway:connectingNode xlink:href="#osgbCN1"/>
      <highway:pathNode xlink:href="#osgbPN1"/>
    </highway:ConnectingLink>
  </os:featureMember>
</os:FeatureCollection>
