<?xml version="1.0" encoding="UTF-8"?>
<os:FeatureCollection xmlns:os="http://namespaces.os.uk/product/1.0" xmlns:highway="http://namespaces.os.uk/mastermap/highwayNetwork/2.0" xmlns:ram="http://namespaces.os.uk/mastermap/routingAndAssetManagement/2.1" xmlns:net="http://inspire.ec.europa.eu/schemas/net/4.0" xmlns:gml="http://www.opengis.net/gml/3.2" xmlns:xlink="http://www.w3.org/1999/xlink" gml:id="OS_HIGHWAYS">
  <os:featureMember>
    <highway:RoadLink gml:id="osgbL1">
      <net:beginLifespanVersion>2024-01-01T00:00:00.000</net:beginLifespanVersion>
      <net:centrelineGeometry>
        <gml:LineString gml:id="LS_osgbL1" srsName="urn:ogc:def:crs:EPSG::27700">
          <gml:posList srsDimension="3" count="2">100 100 10 200 100 10</gml:posList>
        </gml:LineString>
      </net:centrelineGeometry>
      <net:fictitious>false</net:fictitious>
      <highway:roadClassification>Unclassified</highway:roadClassification>
      <highway:routeHierarchy>Local Road</highway:routeHierarchy>
      <highway:formOfWay>Single Carriageway</highway:formOfWay>
      <highway:roadName xml:lang="en">High Street</highway:roadName>
      <highway:directionality xlink:href="https://www.ordnancesurvey.co.uk/xml/codelists/LinkDirectionValue.xml#bothDirections" xlink:title="both directions"/>
      <highway:length uom="m">100</highway:length>
      <highway:startGradeSeparation>0</highway:startGradeSeparation>
      <highway:endGradeSeparation>0</highway:endGradeSeparation>
      <highway:formsPartOf xlink:role="Street" xlink:href="#usrn11111111"/>
    </highway:RoadLink>
  </os:featureMember>
</os:FeatureCollection>
