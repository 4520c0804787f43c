<?xml version="1.0" encoding="UTF-8"?>
<os:FeatureCollection xmlns:os="http://namespaces.os.uk/product/1.0" xmlns:highway="http://namespaces.os.uk/mastermap/highwayNetwork/2.0" xmlns:ram="http://namespaces.os.uk/mastermap/routingAndAssetManagement/2.1" xmlns:net="http://inspire.ec.europa.eu/schemas/net/4.0" xmlns:gml="http://www.opengis.net/gml/3.2" xmlns:xlink="http://www.w3.org/1999/xlink" gml:id="OS_HIGHWAYS">
  <os:featureMember>
    <ram:TurnRestriction gml:id="osgbT1">
      <net:beginLifespanVersion>2024-01-01T00:00:00.000</net:beginLifespanVersion>
    <net:networkRef>
      <net:LinkReference>
        <net:element xlink:href="#osgbL1"/>
        <net:applicableDirection xlink:href="https://www.ordnancesurvey.co.uk/xml/codelists/LinkDirectionValue.xml#inDirection" xlink:title="in direction"/>
      </net:LinkReference>
    </net:networkRef>
    <net:networkRef>
      <net:LinkReference>
        <net:element xlink:href="#osgbL2"/>
        <net:applicableDirection xlink:href="https://www.ordnancesurvey.co.uk/xml/codelists/LinkDirectionValue.xml#inDirection" xlink:title="in direction"/>
      </net:LinkReference>
    </net:networkRef>
      <ram:restriction>No Turn</ram:restriction>
    </ram:TurnRestriction>
  </os:featureMember>
  <os:featureMember>
    <ram:TurnRestriction gml:id="osgbT2">
      <net:beginLifespanVersion>2024-01-01T00:00:00.000</net:beginLifespanVersion>
    <net:networkRef>
      <net:LinkReference>
        <net:element xlink:href="#osgbL2"/>
        <net:applicableDirection xlink:href="https://www.ordnancesurvey.co.uk/xml/codelists/LinkDirectionValue.xml#inDirection" xlink:title="in direction"/>
      </net:LinkReference>
    </net:networkRef>
      <ram:restriction>One Way</ram:restriction>
    </ram:TurnRestriction>
  </os:featureMember>
</os:FeatureCollection>
