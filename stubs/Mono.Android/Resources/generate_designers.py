#!/usr/bin/env python3
"""Generates the Resource designers (Resource.Aapt.cs) of the Android modules from their res folders with aapt.

Needs Debian's aapt (apt-get install -y aapt); CI does not: the generated designers are committed.
Run from anywhere: python3 stubs/Mono.Android/Resources/generate_designers.py

How:
 1. The res folders of all modules (MODULES) are merged into one staging folder, so that ids are unique across the
    app (as Xamarin's final aapt run makes them). File names are lower-cased for aapt (Xamarin keeps the original case
    in the designer) and so are file references inside the XML (@layout/Foo -> @layout/foo).
 2. Ids already in the first-commit designers keep their values: they are pinned in a generated public.xml (a
    placeholder resource reserves a pinned name that has no file).
 3. There is no android.jar here: a stand-in framework package (package id 0x01) is built with `aapt package -x` from
    the android: attributes and @android: resources the XML files use; it is only used with -I.
 4. `aapt package -m -J` writes R.java; each module gets the ids of the resources its own res folder defines, as a
    partial class Resource in its namespace (Resource.Aapt.cs beside its res folder).
"""
import os
import re
import shutil
import subprocess
import sys
import tempfile

ROOT = os.path.abspath(os.path.join(os.path.dirname(__file__), '..', '..', '..'))

MODULES = [
    {
        'res': 'src/MiroNor/Common/Droid/Resources',
        'namespace': 'MiroNor.Common.Droid',
        'designers': ['src/MiroNor/Common/Droid/Resource.Designer.cs',
                      'src/MiroNor/Common/Droid/Resource.Style.designer.cs'],
    },
    {
        'res': 'src/MiroNor/UI/Droid/Resources',
        'namespace': 'MiroNor.UI.Droid',
        'designers': ['src/MiroNor/UI/Droid/Resource.designer.cs',
                      'src/MiroNor/UI/Droid/Resource.Style.designer.cs'],
    },
    {
        'res': 'src/MiroNor/Authorization/Droid/Resources',
        'namespace': 'MiroNor.Authorization.Droid',
        'designers': [],
    },
    {
        'res': 'src/MiroNor/NotificationReceiver/Resources',
        'namespace': 'MiroNor.NotificationReceiver',
        'designers': [],
    },
]

FILE_TYPES = ['anim', 'animator', 'color', 'drawable', 'font', 'layout', 'menu', 'mipmap', 'raw', 'xml']
VALUE_TAGS = {'string': 'string', 'color': 'color', 'dimen': 'dimen', 'bool': 'bool', 'integer': 'integer',
              'style': 'style', 'attr': 'attr', 'array': 'array', 'string-array': 'array', 'integer-array': 'array'}
CLASS_OF = {'attr': 'Attribute', 'bool': 'Boolean', 'dimen': 'Dimension', 'anim': 'Animation', 'styleable': 'Styleable'}
TYPE_OF = {v: k for k, v in CLASS_OF.items()}
FRAMEWORK_TYPE_IDS = {'attr': 1, 'id': 2, 'style': 3, 'string': 4, 'dimen': 5, 'color': 6, 'drawable': 7, 'layout': 8}
FILE_REF = re.compile(r'@(\+?)(' + '|'.join(t for t in FILE_TYPES if t != 'color') + r')/([A-Za-z0-9_.]+)')


def class_name(aapt_type):
    return CLASS_OF.get(aapt_type, aapt_type[0].upper() + aapt_type[1:])


def existing_designer_ids(paths):
    """(type, name) -> id, and the designer classes that are not partial."""
    ids, sealed = {}, set()
    for path in paths:
        current = None
        for line in open(os.path.join(ROOT, path), encoding='utf-8-sig'):
            m = re.search(r'\b(partial\s+)?class\s+(\w+)', line)
            if m and m.group(2) != 'Resource':
                current = m.group(2)
                if not m.group(1):
                    sealed.add(current)
            m = re.search(r'\b(\w+)\s*=\s*(\d+)\s*;', line)
            if m and current and current != 'Styleable':
                ids[(TYPE_OF.get(current, current.lower()), m.group(1))] = int(m.group(2))
    return ids, sealed


def stage(modules, staging):
    """Copies the res folders into one (lower-cased file names); returns what each module defines."""
    owners, case = {}, {}
    for index, module in enumerate(modules):
        defined = module['defined'] = set()
        res = os.path.join(ROOT, module['res'])
        for folder in sorted(os.listdir(res)):
            source = os.path.join(res, folder)
            kind = folder.split('-')[0]
            if not os.path.isdir(source) or (kind not in FILE_TYPES and kind != 'values'):
                continue
            os.makedirs(os.path.join(staging, folder), exist_ok=True)
            for name in sorted(os.listdir(source)):
                base = name.split('.')[0]
                target_name = ('%d_%s' % (index, name)) if kind == 'values' else name.lower()
                target = os.path.join(staging, folder, target_name)
                if name.endswith('.xml'):
                    text = open(os.path.join(source, name), encoding='utf-8').read()
                    text = FILE_REF.sub(lambda m: '@%s%s/%s' % (m.group(1), m.group(2), m.group(3).lower()), text)
                    open(target, 'w', encoding='utf-8').write(text)
                    defined.update(('id', i) for i in re.findall(r'"@\+id/([A-Za-z0-9_]+)"', text))
                    if kind == 'values':
                        defined.update(values_defined(text))
                else:
                    shutil.copyfile(os.path.join(source, name), target)
                if kind != 'values':
                    defined.add((kind, base))
                    case[(kind, base.lower())] = base
        for key in defined:
            owners.setdefault(key, index)
    return case


def values_defined(text):
    found = set()
    for tag, name in re.findall(r'<(\w[\w-]*)\s+[^>]*?name="([^"]+)"', text):
        if tag == 'item':
            continue
        if tag == 'declare-styleable':
            found.add(('styleable', name))
        elif tag in VALUE_TAGS:
            found.add((VALUE_TAGS[tag], name.replace('.', '_')))
    for attrs in re.findall(r'<item\s+([^>]*)>', text) + re.findall(r'<item\s+([^>]*)/>', text):
        t, n = re.search(r'type="(\w+)"', attrs), re.search(r'name="([^"]+)"', attrs)
        if t and n:
            found.add((t.group(1), n.group(1)))
    return found


def framework_package(staging, work):
    """A stand-in android package with the attributes and resources the staged XML files name."""
    attrs, refs = set(), set()
    for folder, _, files in os.walk(staging):
        for name in files:
            if name.endswith('.xml'):
                text = open(os.path.join(folder, name), encoding='utf-8').read()
                attrs.update(re.findall(r'\bandroid:([A-Za-z_]+)\s*=', text))
                refs.update(re.findall(r'@android:(\w+)/([A-Za-z0-9_.]+)', text))
                attrs.update(n for n in re.findall(r'<item\s+name="android:([A-Za-z_]+)"', text))
    res = os.path.join(work, 'framework', 'res', 'values')
    os.makedirs(res)
    entries = sorted(('attr', a) for a in attrs) + sorted(refs)
    values, public, counters = [], [], {}
    for kind, name in entries:
        if kind == 'attr':
            values.append('<attr name="%s" />' % name)
        elif kind == 'color':
            values.append('<color name="%s">#00000000</color>' % name)
        else:
            values.append('<item type="%s" name="%s" />' % (kind, name) if kind == 'id' else '<%s name="%s" />' % (kind, name))
        counters[kind] = counters.get(kind, -1) + 1
        public.append('<public type="%s" name="%s" id="0x01%02x%04x" />' % (kind, name, FRAMEWORK_TYPE_IDS[kind], counters[kind]))
    open(os.path.join(res, 'values.xml'), 'w').write('<resources>\n%s\n</resources>\n' % '\n'.join(values))
    open(os.path.join(res, 'public.xml'), 'w').write('<resources>\n%s\n</resources>\n' % '\n'.join(public))
    manifest = os.path.join(work, 'framework', 'AndroidManifest.xml')
    open(manifest, 'w').write('<manifest xmlns:android="http://schemas.android.com/apk/res/android" package="android" />\n')
    apk = os.path.join(work, 'framework.apk')
    subprocess.check_call(['aapt', 'package', '-f', '-x', '-M', manifest, '-S', os.path.join(work, 'framework', 'res'), '-F', apk])
    return apk


def pin(staging, pinned, defined):
    lines = []
    for (kind, name), value in sorted(pinned.items()):
        if kind in FILE_TYPES and (kind, name) not in defined:
            os.makedirs(os.path.join(staging, kind), exist_ok=True)
            open(os.path.join(staging, kind, name.lower() + '.xml'), 'w').write('<placeholder />\n')
        elif (kind, name) not in defined:
            lines.append('<item type="%s" name="%s" />' % (kind, name))
        lines.append('<public type="%s" name="%s" id="0x%08x" />' % (kind, name, value))
    os.makedirs(os.path.join(staging, 'values'), exist_ok=True)
    open(os.path.join(staging, 'values', 'zz_public.xml'), 'w').write('<resources>\n%s\n</resources>\n' % '\n'.join(lines))


def read_r_java(path):
    ids, arrays, kind = {}, {}, None
    text = open(path).read()
    for m in re.finditer(r'class (\w+) \{|int\[\] (\w+)\s*=\s*\{([^}]*)\}\s*;|int (\w+)\s*=\s*(0x[0-9a-f]+|\d+);', text):
        if m.group(1):
            kind = m.group(1)
        elif m.group(2):
            arrays[m.group(2)] = [int(v, 16) for v in re.findall(r'0x[0-9a-f]+', m.group(3))]
        else:
            ids[(kind, m.group(4))] = int(m.group(5), 0)
    return ids, arrays


def write_designer(module, ids, arrays, case, existing, sealed):
    classes = {}
    for (kind, name) in sorted(module['defined']):
        if kind == 'styleable':
            continue
        aapt_name = name.lower() if case.get((kind, name.lower())) == name else name
        value = ids[(kind, aapt_name)]
        if existing.get((kind, name)) == value:
            continue
        if class_name(kind) in sealed:
            sys.exit('%s: class %s of the first-commit designer is not partial; cannot add %s' % (module['res'], class_name(kind), name))
        classes.setdefault(class_name(kind), []).append('public const int %s = 0x%08x;' % (case.get((kind, aapt_name), name), value))
    for (kind, name) in sorted(module['defined']):
        if kind == 'styleable':
            members = classes.setdefault('Styleable', [])
            members.append('public static int[] %s = new int[] { %s };' % (name, ', '.join('0x%08x' % v for v in arrays[name])))
            for (k, n), v in sorted(ids.items()):
                if k == 'styleable' and n.startswith(name + '_'):
                    members.append('public const int %s = %d;' % (n, v))
    out = ['// <auto-generated>',
           '// Generated by stubs/Mono.Android/Resources/generate_designers.py with Debian\'s aapt ("aapt package -m -J")',
           '// from the res folders beside this file (merged with the other Android modules\' so ids are unique in the app).',
           '// Ids already in the first-commit designers keep their values. Do not edit: re-run the script.',
           '// </auto-generated>',
           '#pragma warning disable 1591',
           '',
           'namespace %s' % module['namespace'],
           '{',
           '    public partial class Resource',
           '    {']
    for index, (name, members) in enumerate(sorted(classes.items())):
        if index:
            out.append('')
        out += ['        public partial class %s' % name, '        {'] + ['            ' + m for m in members] + ['        }']
    out += ['    }', '}', '']
    path = os.path.join(ROOT, os.path.dirname(module['res']), 'Resource.Aapt.cs')
    open(path, 'w', encoding='utf-8').write('\n'.join(out))
    print('wrote', os.path.relpath(path, ROOT))


def main():
    if not shutil.which('aapt'):
        sys.exit('aapt not found: apt-get install -y aapt')
    existing, sealed = {}, {}
    for module in MODULES:
        module['existing'], module['sealed'] = existing_designer_ids(module['designers'])
        existing.update(module['existing'])
    with tempfile.TemporaryDirectory() as work:
        staging = os.path.join(work, 'res')
        case = stage(MODULES, staging)
        defined = set().union(*(m['defined'] for m in MODULES))
        pin(staging, existing, defined)
        apk = framework_package(staging, work)
        manifest = os.path.join(work, 'AndroidManifest.xml')
        open(manifest, 'w').write('<manifest xmlns:android="http://schemas.android.com/apk/res/android" package="mironor.droid" />\n')
        gen = os.path.join(work, 'gen')
        os.makedirs(gen)
        subprocess.check_call(['aapt', 'package', '-f', '-m', '-J', gen, '-M', manifest, '-S', staging, '-I', apk])
        ids, arrays = read_r_java(os.path.join(gen, 'mironor', 'droid', 'R.java'))
    for module in MODULES:
        write_designer(module, ids, arrays, case, module['existing'], module['sealed'])


if __name__ == '__main__':
    main()
