#!/usr/bin/env python3
"""Grows the build list: finds the files of src/ that compile together against stubs/ (a fixpoint: drop the files with
errors, repeat), leaving out the files that README.md names under "kept out of the build".
Builds in a private folder (env W, default /tmp/grow), so that several can run at once without sharing obj/.
Usage: W=/tmp/mine python3 tools/grow.py [candidates-file] > ok.txt   then   python3 tools/grow.py --write ok.txt
  prints the compiling set (paths relative to src/) to stdout;
  $W/errors.txt holds the first round's compiler output; $W/dropped.txt each dropped file's errors from the round that dropped it."""
import os, re, subprocess, sys, collections, glob
ROOT = os.path.dirname(os.path.dirname(os.path.abspath(__file__)))
SRC = ROOT + '/src'
W = os.environ.get('W', '/tmp/grow')
os.makedirs(W + '/stubs', exist_ok=True)
stubproj = open(ROOT + '/stubs/Stubs.csproj').read()
stubproj = stubproj.replace('</Project>', '  <ItemGroup><Compile Include="%s/stubs/**/*.cs" Exclude="%s/stubs/obj/**;%s/stubs/bin/**" /></ItemGroup>\n</Project>' % (ROOT, ROOT, ROOT))
stubproj = stubproj.replace('<PropertyGroup>', '<PropertyGroup><EnableDefaultCompileItems>false</EnableDefaultCompileItems>', 1)
open(W + '/stubs/Stubs.csproj', 'w').write(stubproj)
if sys.argv[1:2] == ['--write']:
    # writes the Compile list of src/Pocoran.csproj from a file of paths relative to src/
    files = sorted(set(l.strip() for l in open(sys.argv[2]) if l.strip()))
    proj = open(SRC + '/Pocoran.csproj').read()
    items = ''.join('    <Compile Include="%s" />\n' % f.replace('&', '&amp;') for f in files)
    proj = re.sub(r'(<ItemGroup>\n)(    <Compile[^\n]*\n)*(  </ItemGroup>\n</Project>)', lambda m: m.group(1) + items + m.group(3), proj)
    open(SRC + '/Pocoran.csproj', 'w').write(proj)
    sys.exit(0)
if len(sys.argv) > 1:
    cands = [l.strip() for l in open(sys.argv[1]) if l.strip()]
else:
    cands = sorted(os.path.relpath(os.path.join(d, f), SRC) for d, _, fs in os.walk(SRC) if '/obj' not in d and '/bin' not in d for f in fs if f.endswith('.cs'))
# files kept out on purpose (a second copy of a class, a file from another version): README's "- `path` — why" lines
readme = open(ROOT + '/README.md').read().split('## Files of src/ kept out of the build')[-1]
excluded = set(p for l in readme.splitlines() if l.startswith('- ') for p in re.findall(r'`([^`]+\.cs)`', l.split(' — ')[0]))
current = [c for c in cands if c not in excluded]
def build(files):
    items = ''.join('    <Compile Include="%s/%s" />\n' % (SRC, f.replace('&', '&amp;')) for f in files)
    proj = open(SRC + '/Pocoran.csproj').read()
    proj = re.sub(r'(<ItemGroup>\n)(    <Compile[^\n]*\n)*(  </ItemGroup>\n</Project>)', lambda m: m.group(1) + items + m.group(3), proj)
    proj = proj.replace('../stubs/Stubs.csproj', W + '/stubs/Stubs.csproj')
    open(W + '/Grow.csproj', 'w').write(proj)
    r = subprocess.run(['dotnet', 'build', W + '/Grow.csproj', '-nologo', '-clp:NoSummary', '-v:q'], capture_output=True, text=True)
    return r.stdout + r.stderr
rnd = 0
while True:
    rnd += 1
    out = build(current)
    errs = collections.defaultdict(list)
    for line in out.splitlines():
        m = re.match(r'\s*(/[^(]+)\((\d+),\d+\): error (\w+): (.*)', line)
        if m:
            p = m.group(1)
            if not p.startswith(SRC + '/'):
                print('STUB ERROR: ' + line, file=sys.stderr); continue
            errs[os.path.relpath(p, SRC)].append((m.group(3), m.group(4)))
        elif ': error' in line and 'Grow.csproj' in line and '.cs(' not in line:
            print(line, file=sys.stderr)
    if rnd == 1:
        open(W + '/errors.txt', 'w').write(out)
    # each dropped file's errors, from the round that dropped it
    with open(W + '/dropped.txt', 'w' if rnd == 1 else 'a') as d:
        for f, es in sorted(errs.items()):
            for code, msg in es: d.write('%s: round %d: %s: %s\n' % (f, rnd, code, msg))
    bad = set(errs)
    print('round %d: %d files, %d with errors' % (rnd, len(current), len(bad)), file=sys.stderr)
    if not bad or not current:
        break
    current = [f for f in current if f not in bad]
for f in current: print(f)
