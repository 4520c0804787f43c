<?xml version="1.0" encoding="UTF-8"?>
<os:FeatureCollection xmlns:os="http://namespaces.os.uk/product/1.0" xmlns:highway="http://namespaces.os.uk/mastermap/highwayNetwork/2.0" xmlns:ram="http://namespaces.os.uk/mastermap/routingAndAssetManagement/2.1" xmlns:net="http://inspire.ec.europa.eu/schemas/net/4.0" xmlns:gml="http://www.opengis.net/gml/3.2" xmlns:xlink="http://www.w3.org/1999/xlink" gml:id="OS_HIGHWAYS">
  <os:featureMember>
    <highway:ConnectingNode gml:id="osgbCN1">
      <net:beginLifespanVersion>2024-01-01T00:00:00.000</net:beginLifespanVersion>
      <highway:geometry>
        <gml:Point gml:id="P_CN1" srsName="urn:ogc:def:crs:EPSG::27700">
          <gml:pos>300 150 10</gml:pos>
        </gml:Point>
      </highway:geometry>
      <highway:roadLink xlink:href="#osgbL3"/>
    </highway:ConnectingNode>
  </os:featureMember>
</os:FeatureCollection>
