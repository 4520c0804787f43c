#!/usr/bin/env python3
"""Writes the tiny DBF and xlsx files the tabular tests read: stops.dbf and fares.xlsx."""
import os
import struct
import zipfile

HERE = os.path.dirname(os.path.abspath(__file__))


def dbf(path, fields, rows):
    """dBASE III table; fields are (name, type C or N, length)."""
    header_size = 32 + 32 * len(fields) + 1
    record_size = 1 + sum(f[2] for f in fields)
    out = struct.pack("<BBBBIHH20x", 3, 124, 1, 1, len(rows), header_size, record_size)
    for name, kind, length in fields:
        out += struct.pack("<11sc4xBB14x", name.encode(), kind.encode(), length, 0)
    out += b"\r"
    for row in rows:
        out += b" " + b"".join(
            (str(v).ljust(n) if k == "C" else str(v).rjust(n)).encode() for (_, k, n), v in zip(fields, row))
    with open(path, "wb") as f:
        f.write(out + b"\x1a")


def cell(ref, value):
    if isinstance(value, str):
        return f'<c r="{ref}" t="inlineStr"><is><t>{value}</t></is></c>'
    return f'<c r="{ref}"><v>{value}</v></c>'


def xlsx(path, sheets):
    """Workbook of (name, rows) sheets, strings inline."""
    main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main"
    rel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships"
    ct = "application/vnd.openxmlformats-officedocument.spreadsheetml"
    with zipfile.ZipFile(path, "w", zipfile.ZIP_DEFLATED) as z:
        z.writestr("[Content_Types].xml",
                   '<Types xmlns="http://schemas.openxmlformats.org/package/2006/content-types">'
                   '<Default Extension="rels" ContentType="application/vnd.openxmlformats-package.relationships+xml"/>'
                   '<Default Extension="xml" ContentType="application/xml"/>'
                   f'<Override PartName="/xl/workbook.xml" ContentType="{ct}.sheet.main+xml"/>'
                   + "".join(f'<Override PartName="/xl/worksheets/sheet{i + 1}.xml" ContentType="{ct}.worksheet+xml"/>'
                             for i in range(len(sheets))) + "</Types>")
        z.writestr("_rels/.rels",
                   '<Relationships xmlns="http://schemas.openxmlformats.org/package/2006/relationships">'
                   f'<Relationship Id="r1" Type="{rel}/officeDocument" Target="xl/workbook.xml"/></Relationships>')
        z.writestr("xl/workbook.xml", f'<workbook xmlns="{main}" xmlns:r="{rel}"><sheets>'
                   + "".join(f'<sheet name="{name}" sheetId="{i + 1}" r:id="s{i + 1}"/>' for i, (name, _) in enumerate(sheets))
                   + "</sheets></workbook>")
        z.writestr("xl/_rels/workbook.xml.rels",
                   '<Relationships xmlns="http://schemas.openxmlformats.org/package/2006/relationships">'
                   + "".join(f'<Relationship Id="s{i + 1}" Type="{rel}/worksheet" Target="worksheets/sheet{i + 1}.xml"/>'
                             for i in range(len(sheets))) + "</Relationships>")
        for i, (_, rows) in enumerate(sheets):
            data = "".join(f'<row r="{r + 1}">' + "".join(cell(f"{chr(65 + c)}{r + 1}", v) for c, v in enumerate(row)) + "</row>"
                           for r, row in enumerate(rows))
            z.writestr(f"xl/worksheets/sheet{i + 1}.xml", f'<worksheet xmlns="{main}"><sheetData>{data}</sheetData></worksheet>')


dbf(os.path.join(HERE, "stops.dbf"), [("ATCOCODE", "C", 12), ("NAME", "C", 20), ("EASTING", "N", 6)],
    [("0100BRA10001", "Market Square", 585100), ("0100BRA10002", "Market Square", 585120), ("0100BRA20001", "Station Road", 586010)])
xlsx(os.path.join(HERE, "fares.xlsx"), [
    ("Stops", [["Name", "Code", "Stage"], ["Market Square", "0100BRA10001", 1], ["Station Road", "0100BRA20001", 2]]),
    ("Adult fares", [["From", "To", "Pence"], [1, 2, 150], [2, 1, 150]]),
])
