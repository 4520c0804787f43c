<?xml version="1.0" encoding="UTF-8"?>
<osgb:FeatureCollection xmlns:osgb="http://www.ordnancesurvey.co.uk/xml/namespaces/osgb" xmlns:gml="http://www.opengis.net/gml" xmlns:xlink="http://www.w3.org/1999/xlink" fid="GDS-PATHS-1">
  <osgb:networkMember>
    <osgb:PathLink fid="osgbP1">
      <osgb:descriptiveGroup>Path</osgb:descriptiveGroup>
      <osgb:descriptiveTerm>Footpath</osgb:descriptiveTerm>
      <osgb:polyline><gml:LineString srsName="osgb:BNG"><gml:coordinates>150,150 150,120</gml:coordinates></gml:LineString></osgb:polyline>
      <osgb:directedNode orientation="-" xlink:href="#osgbPN1"/>
      <osgb:directedNode orientation="+" xlink:href="#osgbPN2"/>
    </osgb:PathLink>
  </osgb:networkMember>
  <osgb:networkMember>
    <osgb:PathNode fid="osgbPN2">
      <osgb:point><gml:Point srsName="osgb:BNG"><gml:coordinates>150,120</gml:coordinates></gml:Point></osgb:point>
    </osgb:PathNode>
  </osgb:networkMember>
  <osgb:networkMember>
    <osgb:ConnectingLink fid="osgbCL1">
      <osgb:directedNode orientation="-" xlink:href="#osgbPN2"/>
      <osgb:directedNode orientation="+" xlink:href="#osgbCN1"/>
    </osgb:ConnectingLink>
  </osgb:networkMember>
  <osgb:networkMember>
    <osgb:ConnectingNode fid="osgbCN1">
      <osgb:referenceToITN xlink:href="#osgb1"/>
    </osgb:ConnectingNode>
  </osgb:networkMember>
</osgb:FeatureCollection>
