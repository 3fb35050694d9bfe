-- The main script: the hooks that AppView binds, each logging that it ran.
local frames = 0

function awake()
    print("main awake")
end

function start()
end

function update()
    frames = frames + 1
end

function ondestroy()
end

function OnApplicationFocus(hasFocus)
    print("main OnApplicationFocus " .. tostring(hasFocus))
end

function OnApplicationPause(isPaused)
    print("main OnApplicationPause " .. tostring(isPaused))
end

function OnApplicationQuit()
    print("main OnApplicationQuit after " .. frames .. " frames")
end

function onMessage(name, msg)
    print("main onMessage " .. name .. " " .. tostring(msg))
end
