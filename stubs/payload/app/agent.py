# Stand-in for the 布嘎 assistant (not in this repository): records how it was started in
# started.txt inside the folder that BUGA_HOME names, then ends.
import os

home = os.environ["BUGA_HOME"].replace("\\", "/")
with open(os.path.join(home, "started.txt"), "w", encoding="utf-8") as f:
    f.write(os.getcwd() + "\n")
    for name in ("BUGA_HOME", "BUGA_LIBS", "SHERPA_MODEL", "PYTHONPATH", "PYTHONIOENCODING"):
        f.write(name + "=" + os.environ.get(name, "") + "\n")
