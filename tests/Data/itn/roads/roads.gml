<?xml version="1.0" encoding="UTF-8"?>
<osgb:FeatureCollection xmlns:osgb="http://www.ordnancesurvey.co.uk/xml/namespaces/osgb" xmlns:gml="http://www.opengis.net/gml" xmlns:xlink="http://www.w3.org/1999/xlink" fid="GDS-ITN-1">
  <osgb:roadMember>
    <osgb:RoadLink fid="osgb1">
      <osgb:descriptiveGroup>Road Topology</osgb:descriptiveGroup>
      <osgb:descriptiveTerm>Local Street</osgb:descriptiveTerm>
      <osgb:natureOfRoad>Single Carriageway</osgb:natureOfRoad>
      <osgb:length>100</osgb:length>
      <osgb:polyline><gml:LineString srsName="osgb:BNG"><gml:coordinates>100,100 200,100</gml:coordinates></gml:LineString></osgb:polyline>
      <osgb:directedNode orientation="-" xlink:href="#osgbN1" gradeSeparation="0"/>
      <osgb:directedNode orientation="+" xlink:href="#osgbN2" gradeSeparation="0"/>
    </osgb:RoadLink>
  </osgb:roadMember>
  <osgb:roadMember>
    <osgb:RoadLink fid="osgb2">
      <osgb:descriptiveGroup>Road Topology</osgb:descriptiveGroup>
      <osgb:descriptiveTerm>Local Street</osgb:descriptiveTerm>
      <osgb:natureOfRoad>Single Carriageway</osgb:natureOfRoad>
      <osgb:length>100</osgb:length>
      <osgb:polyline><gml:LineString srsName="osgb:BNG"><gml:coordinates>200,100 300,100</gml:coordinates></gml:LineString></osgb:polyline>
      <osgb:directedNode orientation="-" xlink:href="#osgbN2" gradeSeparation="0"/>
      <osgb:directedNode orientation="+" xlink:href="#osgbN3" gradeSeparation="1"/>
    </osgb:RoadLink>
  </osgb:roadMember>
  <osgb:roadMember>
    <osgb:Road fid="osgbR1">
      <osgb:descriptiveTerm>Named Road</osgb:descriptiveTerm>
      <osgb:roadName>High Street</osgb:roadName>
      <osgb:networkMember xlink:href="#osgb1"/>
    </osgb:Road>
  </osgb:roadMember>
  <osgb:roadInformationMember>
    <osgb:RoadRouteInformation fid="osgbI1">
      <osgb:directedLink orientation="+" xlink:href="#osgb2"/>
      <osgb:environmentQualifier><osgb:instruction>One Way</osgb:instruction></osgb:environmentQualifier>
    </osgb:RoadRouteInformation>
  </osgb:roadInformationMember>
  <osgb:roadInformationMember>
    <osgb:RoadRouteInformation fid="osgbI2">
      <osgb:directedLink orientation="-" xlink:href="#osgb1"/>
      <osgb:directedLink orientation="+" xlink:href="#osgb2"/>
      <osgb:environmentQualifier><osgb:instruction>No Turn</osgb:instruction></osgb:environmentQualifier>
    </osgb:RoadRouteInformation>
  </osgb:roadInformationMember>
  <osgb:roadInformationMember>
    <osgb:RoadRouteInformation fid="osgbI3">
      <osgb:directedLink orientation="+" xlink:href="#osgb1"/>
      <osgb:environmentQualifier><osgb:instruction>Speed Hump</osgb:instruction></osgb:environmentQualifier>
    </osgb:RoadRouteInformation>
  </osgb:roadInformationMember>
</osgb:FeatureCollection>
