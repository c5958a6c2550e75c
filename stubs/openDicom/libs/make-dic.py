# Writes the two dictionaries of the openDicom stand-in (see ../openDicom.cs) in their plainest form.
# dicom-elements-2007.dic: 6-byte records, group (uint16 LE), element (uint16 LE), VR (2 ASCII bytes);
#   only the elements the stand-in reads by value.
# dicom-uids-2007.dic: records of a length byte + ASCII UID, a length byte + ASCII name; the transfer syntaxes it reads.
import struct, os
here = os.path.dirname(os.path.abspath(__file__))
elements = [(0x0002, 0x0010, 'UI'), (0x0008, 0x0016, 'UI'), (0x0008, 0x0018, 'UI'), (0x0008, 0x0060, 'CS'),
            (0x0010, 0x0010, 'PN'), (0x0018, 0x0050, 'DS'), (0x0020, 0x0013, 'IS'), (0x0020, 0x0032, 'DS'),
            (0x0028, 0x0002, 'US'), (0x0028, 0x0008, 'IS'), (0x0028, 0x0010, 'US'), (0x0028, 0x0011, 'US'),
            (0x0028, 0x0030, 'DS'), (0x0028, 0x0100, 'US'), (0x0028, 0x0101, 'US'), (0x0028, 0x0102, 'US'),
            (0x0028, 0x0103, 'US'), (0x7FE0, 0x0010, 'OW')]
with open(os.path.join(here, 'dicom-elements-2007.dic'), 'wb') as f:
    for g, e, vr in elements:
        f.write(struct.pack('<HH', g, e) + vr.encode('ascii'))
uids = [('1.2.840.10008.1.2', 'Implicit VR Little Endian'), ('1.2.840.10008.1.2.1', 'Explicit VR Little Endian'),
        ('1.2.840.10008.1.2.2', 'Explicit VR Big Endian')]
with open(os.path.join(here, 'dicom-uids-2007.dic'), 'wb') as f:
    for uid, name in uids:
        f.write(bytes([len(uid)]) + uid.encode('ascii') + bytes([len(name)]) + name.encode('ascii'))
